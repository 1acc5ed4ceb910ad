/*
 * A status packet with C 0x80 and the constructor's detector code as P. Its body is seven
 * single-byte fields read or written in a fixed order. DetectorType is set by the constructor and
 * never goes on the wire; it tells apart the instances built for different detectors. After a
 * read, Updated is raised once all seven bytes are in.
 */
using System.Collections.Generic;
using System.Linq;
using Rennodex.Panel.MelsaNia.Helpers;
using Rennodex.Panel.MelsaNia.Model;

namespace Rennodex.Panel.MelsaNia
{
    /// <summary>
    /// Status of one detector (P is its code: 0x60 front, 0x61 back, 0x62 aux): the flame, high
    /// voltage, optical filter heating and current switches and whether the last switching succeeded,
    /// one byte each.
    /// </summary>
    class DetectorStatusPacket : PacketBase
    {
        private readonly byte _detectorCode;

        public DetectorStatusPacket(byte detectorCode, DetectorType detectorType)
        {
            _detectorCode = detectorCode;
            // Kept only in memory; Serialize neither writes nor reads it.
            DetectorType = detectorType;
        }

        /// <summary>
        /// P is the second header byte the serializer writes, so instances built with different
        /// detector codes carry different headers.
        /// </summary>
        protected override byte P => _detectorCode;
        protected override byte C => 0x80;

        public override void Serialize(Wrapper wrapper)
        {
            // The wire order differs from the order the summary lists: flame, high voltage, flame
            // switching result, high-voltage switching result, filter heating switching result,
            // filter heating, current. Reordering these calls shifts every field after the change.
            wrapper.AsByte(() => IsFlameOn, b => IsFlameOn = b);
            wrapper.AsByte(() => IsHighVoltagesOn, b => IsHighVoltagesOn = b);
            wrapper.AsByte(() => FlameOnFlameOfSucceded, b => FlameOnFlameOfSucceded = b);
            wrapper.AsByte(() => HighVoltagesTurnOnOffSucceded, b => HighVoltagesTurnOnOffSucceded = b);
            wrapper.AsByte(() => TurnOnOffOpticalFilterHeatingSuccided, b => TurnOnOffOpticalFilterHeatingSuccided = b);
            wrapper.AsByte(() => TurnOnOpticalFilterHeating, b => TurnOnOpticalFilterHeating = b);
            wrapper.AsByte(() => CurrentOn, b => CurrentOn = b);
            if (wrapper is ReaderWrapper)
            {
                RaiseUpdated();
            }
        }

        /// <summary>
        /// Each flag is kept as a raw byte rather than a bool, so the byte received is stored as is
        /// and written back unchanged.
        /// </summary>
        byte _isFlameOn;

        public byte IsFlameOn
        {
            get => _isFlameOn;
            set => SetProperty(ref _isFlameOn, value);
        }

        byte _isHighVoltagesOn;

        public byte IsHighVoltagesOn
        {
            get => _isHighVoltagesOn;
            set => SetProperty(ref _isHighVoltagesOn, value);
        }

        byte _flameOnFlameOfSucceded;

        public byte FlameOnFlameOfSucceded
        {
            get => _flameOnFlameOfSucceded;
            set => SetProperty(ref _flameOnFlameOfSucceded, value);
        }

        byte _highVoltagesTurnOnOffSucceded;

        public byte HighVoltagesTurnOnOffSucceded
        {
            get => _highVoltagesTurnOnOffSucceded;
            set => SetProperty(ref _highVoltagesTurnOnOffSucceded, value);
        }

        byte _turnOnOffOpticalFilterHeatingSuccided;

        public byte TurnOnOffOpticalFilterHeatingSuccided
        {
            get => _turnOnOffOpticalFilterHeatingSuccided;
            set => SetProperty(ref _turnOnOffOpticalFilterHeatingSuccided, value);
        }

        byte _turnOnOpticalFilterHeating;

        public byte TurnOnOpticalFilterHeating
        {
            get => _turnOnOpticalFilterHeating;
            set => SetProperty(ref _turnOnOpticalFilterHeating, value);
        }

        byte _currentOn;

        public byte CurrentOn
        {
            get => _currentOn;
            set => SetProperty(ref _currentOn, value);
        }

        /// <summary>
        /// Get-only, so it stays as the constructor set it, even after a read.
        /// </summary>
        public DetectorType DetectorType { get; }
    }
}
