/*
 * Defines the param type that PropertyCollector binds to object properties: an AdjustableParam
 * whose accessor delegates Dispose can clear.
 */
using System;
using Rennodex.Panel.Common;

namespace Rennodex.Panel.MsdOld
{
	/// <summary>
	/// Adds IAllwaysWritableParam and IDisposable to AdjustableParam; the two constructors only
	/// forward a ParamInfos set or a single ParamInfo to the base.
	/// </summary>
	public class ParamPropertyWrapper : AdjustableParam, IAllwaysWritableParam, IDisposable
	{
		public ParamPropertyWrapper(string deviceId, int deviceNumber, string paramId, ParamInfos infos, IInstrument owner)
			: base(deviceId, deviceNumber, paramId, infos, owner)
		{
		}

		public ParamPropertyWrapper(string deviceId, int deviceNumber, string paramId, ParamInfo info, IInstrument owner)
			: base(deviceId, deviceNumber, paramId, info, owner)
		{
		}

		public double Frequency
		{
			get { return 6d; }
		}

		/// <summary>
		/// Lets go of the device object: the accessors bound to it are dropped.
		/// </summary>
		public void Dispose()
		{
			MeasuredGetter = null;
			MeasuredSetter = null;
			ControlledGetter = null;
			ControlledSetter = null;
			AssignedGetter = null;
			AssignedSetter = null;
			AllowableGetter = null;
			AllowableSetter = null;
			WrongGetter = null;
			WrongSetter = null;
			CounterGetter = null;
			CounterSetter = null;
		}
	}
}
