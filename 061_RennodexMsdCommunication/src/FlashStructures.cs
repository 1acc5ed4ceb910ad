/*
 * Defines the record types kept in flash. FlashCounters holds six service counters that are marks
 * on disk and elapsed times after Correct, plus the detector configuration. Its fixed binary
 * layout is written in whole minutes. FlashRange is a half-open page range with conversions to
 * byte positions at 256 bytes per page.
 */
using Rennodex.Msd.Communication.Helpers;
using System;
using System.IO;

namespace Rennodex.Msd.Communication
{
    public class FlashConfiguration
    {
        public FlashIonSource IonSource { get; private set; }
        public FlashFlags Flags { get; private set; }

        public double MaxMultiplierVoltage
        {
            // 3000 V when the Multiplier3000V flag is set, otherwise 2500 V.
            get { return Flags.HasFlag(FlashFlags.Multiplier3000V) ? 3000 : 2500; }
        }

        public FlashConfiguration(FlashIonSource ionSource = FlashIonSource.Usual, FlashFlags flags = default(FlashFlags))
        {
            IonSource = ionSource;
            Flags = flags;
        }
    }

    public class FlashCounters : IFlashSerializable
    {
        /// <summary>
        /// Written into each record and used by Flash as the counters sector's header version.
        /// </summary>
        internal const ushort Version = 0;

        /// <summary>
        /// Computed once, when the type is initialized, as the time since a fixed epoch. Age marks
        /// store this value, and Correct subtracts them from the current process's Age.
        /// </summary>
        internal static readonly TimeSpan Age = DateTime.UtcNow - new DateTime(2018, 1, 1);

        public static readonly TimeSpan MaxTurboPumpOilCartridgeUse = TimeSpan.FromHours(17500);
        public static readonly TimeSpan MaxTurboPumpBearingUse = TimeSpan.FromHours(35000);
        public static readonly TimeSpan MaxForelinePumpOilUse = TimeSpan.FromHours(3000);
        public static readonly TimeSpan MaxForelinePumpOilAge = TimeSpanExtension.FromMonths(12);
        public static readonly TimeSpan MaxVacuumFluidOfDiffusionPumpAge = TimeSpanExtension.FromMonths(30);
        public static readonly TimeSpan MaxOilFreeForelinePumpAge = TimeSpanExtension.FromMonths(12);

        public TimeSpan TurboPumpOilCartridgeUse { get; set; }
        public TimeSpan TurboPumpBearingUse { get; set; }
        public TimeSpan ForelinePumpOilUse { get; set; }
        public TimeSpan ForelinePumpOilAge { get; set; }
        public TimeSpan VacuumFluidOfDiffusionPumpAge { get; set; }
        public TimeSpan OilFreeForelinePumpAge { get; set; }

        private FlashConfiguration _configuration;
        public FlashConfiguration Configuration
        {
            get { return _configuration; }
            // A null configuration becomes the default one with the Usual ion source, so Write
            // never meets null.
            internal set { _configuration = value ?? new FlashConfiguration(FlashIonSource.Usual); }
        }

        internal FlashCounters Correct(TimeSpan reference)
        {
            // Mutates in place and returns this. Example: a ForelinePumpOilAge mark of 100 days
            // and an Age of 130 days give 30 days.
            TurboPumpOilCartridgeUse = reference - TurboPumpOilCartridgeUse;
            TurboPumpBearingUse = reference - TurboPumpBearingUse;
            ForelinePumpOilUse = reference - ForelinePumpOilUse;
            ForelinePumpOilAge = Age - ForelinePumpOilAge;
            VacuumFluidOfDiffusionPumpAge = Age - VacuumFluidOfDiffusionPumpAge;
            OilFreeForelinePumpAge = Age - OilFreeForelinePumpAge;

            return this;
        }

        /// <summary>
        /// Shallow copy: the copy shares the same Configuration object, which has no public
        /// setters.
        /// </summary>
        internal FlashCounters MemberwiseClone()
        {
            return (FlashCounters)base.MemberwiseClone();
        }

        /// <summary>
        /// Layout: six uint32 minute counts, a ushort version, an ion source byte and a flags byte.
        /// Any part of a minute is lost on write.
        /// </summary>
        void IFlashSerializable.Read(BinaryReader reader)
        {
            TurboPumpOilCartridgeUse = TimeSpan.FromMinutes(reader.ReadUInt32());
            TurboPumpBearingUse = TimeSpan.FromMinutes(reader.ReadUInt32());
            ForelinePumpOilUse = TimeSpan.FromMinutes(reader.ReadUInt32());
            ForelinePumpOilAge = TimeSpan.FromMinutes(reader.ReadUInt32());
            VacuumFluidOfDiffusionPumpAge = TimeSpan.FromMinutes(reader.ReadUInt32());
            OilFreeForelinePumpAge = TimeSpan.FromMinutes(reader.ReadUInt32());
            // The version is skipped here; the sector header already checks it.
            reader.ReadUInt16();
            Configuration = new FlashConfiguration((FlashIonSource)reader.ReadByte(), (FlashFlags)reader.ReadByte());
        }

        void IFlashSerializable.Write(BinaryWriter writer)
        {
            writer.Write(IntConverter.ToUInt32(TurboPumpOilCartridgeUse.TotalMinutes));
            writer.Write(IntConverter.ToUInt32(TurboPumpBearingUse.TotalMinutes));
            writer.Write(IntConverter.ToUInt32(ForelinePumpOilUse.TotalMinutes));
            writer.Write(IntConverter.ToUInt32(ForelinePumpOilAge.TotalMinutes));
            writer.Write(IntConverter.ToUInt32(VacuumFluidOfDiffusionPumpAge.TotalMinutes));
            writer.Write(IntConverter.ToUInt32(OilFreeForelinePumpAge.TotalMinutes));
            writer.Write(Version);
            writer.Write((byte)Configuration.IonSource);
            writer.Write((byte)Configuration.Flags);
        }

        public FlashCounters()
        {
            Configuration = null;
        }

        /// <summary>
        /// Use marks start at the board's current counters, so elapsed use starts at zero. Age
        /// marks stay zero unless the caller sets them.
        /// </summary>
        public FlashCounters(Frames.VacuumCounters reference)
            : this()
        {
            TurboPumpOilCartridgeUse = reference.Pump;
            TurboPumpBearingUse = reference.Pump;
            ForelinePumpOilUse = reference.Oil;
        }
    }

    public struct FlashRange
    {
        /// <summary>
        /// StopPage is exclusive: CountPages is StopPage minus StartPage.
        /// </summary>
        public readonly int StartPage;
        public readonly int StopPage;

        public int CountPages
        {
            get { return StopPage - StartPage; }
        }

        internal static int GetPosition(int page)
        {
            // Example: page 0x101 starts at byte 0x10100.
            return page * Flash.BytesPerPage;
        }

        public int StartPosition
        {
            get { return GetPosition(StartPage); }
        }

        public int StopPosition
        {
            get { return GetPosition(StopPage); }
        }

        public int CountBytes
        {
            get { return GetPosition(CountPages); }
        }

        public FlashRange(int startPage, int countPages)
        {
            StartPage = startPage;
            StopPage = startPage + countPages;
        }
    }
}
