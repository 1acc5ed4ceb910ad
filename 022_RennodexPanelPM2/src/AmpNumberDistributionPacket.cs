/*
 * Holds a variable-length list of detector records for packet 0xF9 and moves them through a
 * Wrapper. The one Serialize pass writes from the getters or reads into the setters. Each Detector
 * is a change-notifying record of a 32-bit address and two single bytes, so it takes six bytes at
 * the usual widths. Updated is raised only after a read pass, once every listed detector has been
 * filled in.
 */
using System;
using System.Collections.Generic;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.PM2;

internal class AmpNumberDistributionPacket : NotifyPropertyChanged, IPacket<byte>
{
    #region ID

    private const byte Id = 0xF9;

    #endregion ID


    #region Detectors

    private readonly List<Detector> _detectors = new();

    public List<Detector> Detectors => _detectors;

    #endregion Detectors


    void IBinarySerializable.Serialize(Wrapper wrapper)
    {
        // Only detectors already in the list are covered, because the wrapper never adds or
        // removes entries. Three entries take 18 bytes, and an empty list moves no bytes but a
        // read still raises Updated.
        foreach (var detector in _detectors)
        {
            wrapper.AsUInt32(() => detector.UniqueAddress, u => detector.UniqueAddress = u);
            wrapper.AsByte(() => detector.DetectorType, b => detector.DetectorType = b);
            wrapper.AsByte(() => detector.DetectorNumber, b => detector.DetectorNumber = b);
        }

        if (wrapper is ReaderWrapper) RaiseUpdated();
    }


    public class Detector : NotifyPropertyChanged
    {
        #region UniqueAdress

        private uint _uniqueAddress;

        public uint UniqueAddress
        {
            get { return _uniqueAddress; }
            set { SetProperty(ref _uniqueAddress, value, UniqueAddressPropertyName); }
        }

        /// <summary>
        /// The name strings are public instance fields passed to SetProperty, so each change is
        /// reported under that property's own name.
        /// </summary>
        public string UniqueAddressPropertyName = nameof(UniqueAddress);

        #endregion UniqueAdress

        #region DetectorType

        private byte _detectorType;

        public byte DetectorType
        {
            get { return _detectorType; }
            set { SetProperty(ref _detectorType, value, DetectorTypePropertyName); }
        }

        public string DetectorTypePropertyName = nameof(DetectorType);

        #endregion DetectorType

        #region DetectorNumber

        private byte _detectorNumber;

        public byte DetectorNumber
        {
            get { return _detectorNumber; }
            set { SetProperty(ref _detectorNumber, value, DetectorNumberPropertyName); }
        }

        public string DetectorNumberPropertyName = nameof(DetectorNumber);

        #endregion DetectorNumber
    }


    byte IPacket<byte>.Id => Id;

    /// <summary>
    /// Measured from this instance on every access rather than once per type, as the fixed-layout
    /// packets do.
    /// </summary>
    byte IPacket<byte>.MaxLength => this.Length();

    public event EventHandler? Updated;

    protected virtual void RaiseUpdated()
    {
        Updated?.Invoke(this, EventArgs.Empty);
    }
}
