/*
 * Base for a PM3 instrument device. The constructor takes a connection from the subclass, wraps it
 * for an Instrument and hooks the instrument's events. Each Param the instrument adds is mirrored
 * into a local AdjustableParam whose getters and setters act on the original. Property changes on
 * the original are forwarded to the mirror, matched by device id, this device's number and param
 * id. Commands, analysis control, reboot and config save go straight to the instrument, and its
 * raw receive and send traffic is re-raised as Rx and Tx with this device as sender.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Communication;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives;
using Rennodex.Panel.CommonPM3;
using Rennodex.Panel.SimplePM3;
using Rennodex.VirtualChromatograph.Common.Helpers;
using Rennodex.VirtualChromatograph.Common.Interfaces;
using Param = Rennodex.Panel.Common.Param;
using System.IO.Ports;
using Rennodex.VirtualChromatograph.PM3Devices.Communication;

namespace Rennodex.VirtualChromatograph.PM3Devices.Common
{
   // ReSharper disable once InconsistentNaming
   internal abstract class PM3DeviceCommon: Rennodex.VirtualChromatograph.Common.Helpers.NotifyPropertyChanged, ILcRemoteDevice, IPM3Device, ILcDiagnosticsLogSupport
   {
      #region Fields

      /// <summary>
      /// Created by the subclass override; the device listens on it directly, and the instrument
      /// reaches it through a ClientWrapper.
      /// </summary>
      private readonly Rennodex.Panel.Common.Communication.Client _connection;
      private readonly Instrument _instrument;
      /// <summary>
      /// Built in the constructor from an empty object array and Id; its DeviceNumber is the middle
      /// part of the key used to look up mirrored params.
      /// </summary>
      private readonly FlatParams _parameters;
      /// <summary>
      /// Mirrors of the instrument's params, exposed as Params; only ParamsCollectionChanged adds
      /// or removes entries.
      /// </summary>
      private readonly Params _localParams = new Params();

      #endregion

      #region Public Properties

      public abstract string Id { get; }
      public abstract string Name { get; }

      #endregion

      /// <summary>
      /// Called from the base constructor, so an override runs before the subclass constructor body
      /// and must not rely on state set there.
      /// </summary>
      protected abstract Client GetDefaultConnection();
      public PM3DeviceCommon()
      {
         _connection = GetDefaultConnection(); 
         _connection.Connected += Connected;
         _connection.Disconnected += Disconnected;
         _connection.DataReceived1 += DataReceived;

         _instrument = new Instrument { NoReceiveTimer = true };
         // The wrapper gets a no-op prepare action and forwards writes and connection events to
         // _connection, so the instrument and this device share one link.
         _instrument.Connect(new ClientWrapper(client => { }, _connection));
         _instrument.Params.CollectionChanged += ParamsCollectionChanged;

         _instrument.AllParametersLoaded += AllParamsLoaded;
         _instrument.DiagDataRx += RaiseRx;
         _instrument.DiagDataTx += RaiseTx;
         _instrument.ParamReceived += ParamReceived;
         _instrument.Started += Started;
         

         // Id is read through the subclass override while still inside the base constructor.
         _parameters = new FlatParams(new object[0], Id);
      }

      /// <summary>
      /// Empty hook that subclasses override to react to the instrument's Started event.
      /// </summary>
      protected virtual void Started(object instrument, InstrumentMultiStartEventArgs e)
      {           
      }

      protected virtual void ParamReceived(Param obj)
      {
      
      }

      private void AllParamsLoaded(IInstrument instrument)
      {
          // Serial reads the instrument's SerialNumber, so listeners are told to re-read it once
          // all params are loaded.
          RaisePropertyChanged(nameof(Serial));
      }

      protected virtual void ParamsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
      {
         // Each mirror's accessors close over the original Param, so reads and writes on the
         // mirror act on the instrument's object; Wrong gets only a getter.
         if (e.NewItems != null)
            foreach (Param param in e.NewItems.OfType<Param>())
            {
               // The mirror takes this device's DeviceNumber rather than a number from the param's
               // own id, matching the key used for later lookups.
               AdjustableParam instrumentParam = new AdjustableParam(param.Id.DeviceId, _parameters.DeviceNumber, param.Id.ParamId, param.Info);
               instrumentParam.AssignedGetter = () => param.Assigned;
               instrumentParam.AssignedSetter = o => param.Assigned = o;

               instrumentParam.MeasuredGetter = () => param.Measured;
               instrumentParam.MeasuredSetter = o => param.Measured = o;

               instrumentParam.ControlledGetter = () => param.Controlled;
               instrumentParam.ControlledSetter = o => param.Controlled = o;

               instrumentParam.WrongGetter = () => param.Wrong;
               instrumentParam.CounterGetter = () => param.Counter;
               instrumentParam.CounterSetter = i => param.Counter = i;

               param.PropertyChanged += ParamPropertyChanged;
               _localParams.Add(instrumentParam);
            }
         // Removed params are unsubscribed and their mirror is found by the same three-part key;
         // if no mirror is found, the handler returns.
         if (e.OldItems != null)
            foreach (Param param in e.OldItems.OfType<Param>())
            {
               param.PropertyChanged -= ParamPropertyChanged;
               Param localParam = _localParams[param.Id.DeviceId, _parameters.DeviceNumber, param.Id.ParamId];
               if (localParam == null)
                  return;
               _localParams.Remove(localParam);
            }
      }
      private void ParamPropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         // Senders that are not Param, and params without an AdjustableParam mirror, are ignored.
         if (!(sender is Param param)) return;
         if (!(_localParams[param.Id.DeviceId, _parameters.DeviceNumber, param.Id.ParamId] is AdjustableParam instrumentParam))
            return;

         // Only the property name is passed on, and the mirror raises its own change for it.
         instrumentParam.NotifyParamPropertyChanged(e.PropertyName);
      }

      // ReSharper disable once UnusedParameter.Local
      private void DataReceived(ArraySegment<byte> arraySegment)
      {
    
      }

      private void Disconnected(object sender, EventArgs e)
      {
      }

      private void Connected(object sender, EventArgs e)
      {
      }

      #region Implementation of ILcRemoteDevice
      
      public FlatParams Parameters => _parameters;

      /// <summary>
      /// Start and Stop both use index 1, RunMethod uses 0, and IsReady checks stage index 0.
      /// </summary>
      public void StartAnalysis() => _instrument.Start(1);

      public void StopAnalysis() => _instrument.Stop(1);

      public void RunMethod() => _instrument.RunMethod(0);
      public bool IsReady => _instrument.Stage[0] == InstrumentStage.READY;
      /// <summary>
      /// The result is null when the connection does not implement ILcConnection.
      /// </summary>
      public ILcConnection Connection => _connection as ILcConnection;
      public string Serial => _instrument.SerialNumber;

      #endregion

      #region Implementation of ILcPassiveDevice

      public Params Params => _localParams;
      public void SendCommand(Command command) => _instrument.WriteCommand(command);
      public void SaveConfig() => _instrument.SaveConfigToInstrument();
      public void Reboot() => _instrument.Reboot();
      /// <summary>
      /// The call goes through IMultipleStopSource with index 1, the same index StartAnalysis uses.
      /// </summary>
      public void SetAnalysisTime(double value) => ((IMultipleStopSource)_instrument).SetAnalysisTime(1, value);
      
      #endregion

      #region Implementation of ILcDiagnosticsLogSupport

      public event Action<ILcDiagnosticsLogSupport, ArraySegment<byte>, string> Rx;
      public event Action<ILcDiagnosticsLogSupport, ArraySegment<byte>, string> Tx;

      /// <summary>
      /// Rx and Tx pass this device as sender and an empty string as the third argument; the
      /// instrument's sender argument is dropped.
      /// </summary>
      protected virtual void RaiseRx(IDiagnosticLogSupport diagnosticLogSupport, ArraySegment<byte> arraySegment) => Rx?.Invoke(this, arraySegment, "");

      protected virtual void RaiseTx(IDiagnosticLogSupport diagnosticLogSupport, ArraySegment<byte> arraySegment) => Tx?.Invoke(this, arraySegment, "");

      #endregion
   }
}
