using System;
using System.Text;

namespace Rennodex.VirtualChromatograph.Runge.Helpers
{
    /// <summary>
    /// Base of all commands; Id is the protocol keyword and is set once in the constructor.
    /// </summary>
    internal abstract class DeviceCommand
    {
        public string Id { get; private set; }

        protected DeviceCommand(string id)
        {
            Id = id;
        }

        /// <summary>
        /// Returns the ASCII bytes to write to the port, ending with a carriage return (0x0D).
        /// </summary>
        public abstract byte[] GetRequest();

        /// <summary>
        /// Stores whatever the reply carries; implementations that ignore replies leave it empty.
        /// </summary>
        public abstract void ParseResponse(string response);
    }

    internal abstract class ControlCommand : DeviceCommand
    {
        protected ControlCommand(string id) : base(id)
        { }

        public override byte[] GetRequest()
        {
            // Example: AutozeroCommand yields the bytes of "AZ" followed by 0x0D.
            return Encoding.ASCII.GetBytes(Id + "\x0D");
        }
    }

    internal abstract class RequestCommand : DeviceCommand
    {
        public RequestCommand(string id) : base(id)
        { }

        public override byte[] GetRequest()
        {
            // Example: StatusCommand yields "STATUS?" plus 0x0D, asking the device for its current
            // value.
            return Encoding.ASCII.GetBytes(Id + "?\x0D");
        }
    }

    internal class IdentifyCommand : RequestCommand
    {
        public IdentifyCommand() : base("IDENTIFY")
        {}

        public string DeviceType { get; set; }
        public string Manufacturer { get; set; }
        public string ModelName { get; set; }
        public string OemManufacturer { get; set; }
        public string OemModelName { get; set; }
        public string SerialNumber { get; set; }
        public string UniqueHardwareSerialNumber { get; set; }

        /// <summary>
        /// Fields are taken by position: with "a,b,c,d,e,f,g", DeviceType becomes "a" and
        /// UniqueHardwareSerialNumber becomes "g". Fields after the seventh are ignored, and no
        /// field is trimmed.
        /// </summary>
        public override void ParseResponse(string response)
        {
            if (string.IsNullOrEmpty(response))return;

            var parts = response.Split(',');
            // Fewer than seven fields means nothing is assigned; there is no partial update.
            if(parts.Length < 7)return;

            DeviceType = parts[0];
            Manufacturer = parts[1];
            ModelName = parts[2];
            OemManufacturer = parts[3];
            OemModelName = parts[4];
            SerialNumber = parts[5];
            UniqueHardwareSerialNumber = parts[6];
        }
    }

    internal class InfoCommand : RequestCommand
    {
        public InfoCommand() : base("INFO")
        {}

        public string Info { get; set; }

        public override void ParseResponse(string response)
        {
            // The raw reply is kept as it is, including null or an empty string.
            Info = response;
        }
    }

    /// <summary>
    /// Shared parser for the two module slots; the subclasses differ only in the keyword they send.
    /// </summary>
    internal abstract class ModuleInfoCommand : RequestCommand
    {
        protected ModuleInfoCommand(string id) : base(id)
        { }

        public ModuleType ModuleType { get; set; }
        public string SerialNumber { get; set; }
        public double WaveLength { get; set; }
        public double LedSetCurrent { get; set; }
        public string ModuleInstallationDate { get; set; }
        public string ModuleValidationDate { get; set; }
        public double MaxReachedPeakCurrent { get; set; }
        public double LedTotalCharge { get; set; }
        public double TotalWorkingTime { get; set; }

        /// <summary>
        /// Nine positional fields are expected. Conversions run in field order, so a non-numeric
        /// WaveLength throws a FormatException after ModuleType and SerialNumber have already been
        /// updated.
        /// </summary>
        public override void ParseResponse(string response)
        {
            if (string.IsNullOrEmpty(response)) return;

            var parts = response.Split(',');
            if (parts.Length < 9) return;

            // The number is cast without a range check: 2 becomes SpectralFilter, while an
            // undefined value such as 7 is stored as that raw number.
            ModuleType = (ModuleType)parts[0].ToInt();
            SerialNumber = parts[1];
            WaveLength = parts[2].ToDouble();
            LedSetCurrent = parts[3].ToDouble();
            ModuleInstallationDate = parts[4];
            ModuleValidationDate = parts[5];
            MaxReachedPeakCurrent = parts[6].ToDouble();
            LedTotalCharge = parts[7].ToDouble();
            TotalWorkingTime = parts[8].ToDouble();
        }
    }

    internal class ModuleInfo0Command : ModuleInfoCommand
    {
        public ModuleInfo0Command() : base("MOD_INFO")
        {}
    }

    internal class ModuleInfo1Command : ModuleInfoCommand
    {
        public ModuleInfo1Command() : base("MOD1_INFO")
        {}
    }

    /// <summary>
    /// Setup commands read a value with the ? request and write one with GetSetup, both through the
    /// single Value property.
    /// </summary>
    internal abstract class SetupCommand : RequestCommand
    {
        protected SetupCommand(string id) : base(id)
        { }

        public int Value { get; set; }

        public override void ParseResponse(string response)
        {
            // There is no empty check here: Convert.ToInt32 gives 0 for null and throws a
            // FormatException for non-numeric text, including an empty string.
            Value = response.ToInt();
        }

        public byte[] GetSetup()
        {
            // Example: a GainCommand with Value 3 produces "GAIN:3" followed by 0x0D.
            return Encoding.ASCII.GetBytes(Id + ":" + Value + "\x0D");
        }
    }

    internal class TimeConstantCommand : SetupCommand
    {
        public TimeConstantCommand() : base("TC")
        { }
    }

    internal class DataRateCommand : SetupCommand
    {
        public DataRateCommand() : base("DR")
        { }
    }

    internal class IntegrationTimeCommand : SetupCommand
    {
        public IntegrationTimeCommand() : base("IT")
        { }
    }

    internal class Signal1ModeCommand : SetupCommand
    {
        public Signal1ModeCommand() : base("SIG1_MODE")
        { }
    }

    internal class Signal2ModeCommand : SetupCommand
    {
        public Signal2ModeCommand() : base("SIG2_MODE")
        { }
    }

    internal class SignalSourceCommand : SetupCommand
    {
        public SignalSourceCommand() : base("SIG_SRC")
        { }
    }

    internal class GainCommand : SetupCommand
    {
        public GainCommand() : base("GAIN")
        { }
    }

    internal class WaveLength1Command : SetupCommand
    {
        public WaveLength1Command() : base("WL1")
        { }
    }

    internal class WaveLength2Command : SetupCommand
    {
        public WaveLength2Command() : base("WL2")
        { }
    }

    internal class StatusCommand : RequestCommand
    {
        public StatusCommand() : base("STATUS")
        { }

        public string DeviceState { get; set; }

        public override void ParseResponse(string response)
        {
            DeviceState = response;
        }
    }

    internal class ErrorsCommand : RequestCommand
    {
        public ErrorsCommand() : base("ERRORS")
        { }

        public string Error { get; set; }

        public override void ParseResponse(string response)
        {
            Error = response;
        }
    }

    internal class AutozeroCommand : ControlCommand
    {
        public AutozeroCommand() : base("AZ")
        { }

        /// <summary>
        /// Control commands expect no data back, so the reply is discarded.
        /// </summary>
        public override void ParseResponse(string response)
        {
        }
    }

    internal class ClearErrorsCommand : ControlCommand
    {
        public ClearErrorsCommand() : base("CLS")
        { }

        public override void ParseResponse(string response)
        {
        }
    }

    internal class ResetCommand : ControlCommand
    {
        public ResetCommand() : base("RESET")
        { }

        public override void ParseResponse(string response)
        {
        }
    }

    internal class StandByOnCommand : ControlCommand
    {
        public StandByOnCommand()
            : base("STANDBY_ON")
        { }

        public override void ParseResponse(string response)
        {
        }
    }

    internal class StandByOffCommand : ControlCommand
    {
        public StandByOffCommand()
            : base("STANDBY_OFF")
        { }

        public override void ParseResponse(string response)
        {
        }
    }

    internal class Led1InitStateCommand : SetupCommand
    {
        public Led1InitStateCommand() : base("LED1_INIT_STATE")
        { }
    }

    internal class Led2InitStateCommand : SetupCommand
    {
        public Led2InitStateCommand() : base("LED2_INIT_STATE")
        { }
    }

    internal class Led1Command : SetupCommand
    {
        public Led1Command() : base("LED1")
        { }
    }

    internal class Led2Command : SetupCommand
    {
        public Led2Command() : base("LED2")
        { }
    }

    internal class TempCoeffCommand : SetupCommand
    {
        public TempCoeffCommand() : base("TEMP_COEFF")
        { }
    }

    internal class TempRefCommand : SetupCommand
    {
        public TempRefCommand() : base("TEMP_REF")
        { }
    }

    internal class SignalCommand : RequestCommand
    {
        public SignalCommand() : base("SIG")
        { }

        public double AutozeroSignalIntensity { get; set; }
        public double SignalIntensity { get; set; }
        public double ReferenceIntensity { get; set; }
        public double PmtTemperature { get; set; }

        /// <summary>
        /// Reads four positional fields; a reply "10,20,30,35" sets AutozeroSignalIntensity to 10,
        /// SignalIntensity to 20, ReferenceIntensity to 30 and PmtTemperature to 35.
        /// </summary>
        public override void ParseResponse(string response)
        {
            if (string.IsNullOrEmpty(response)) return;

            var parts = response.Split(',');
            // A reply with fewer than four fields leaves all previous readings unchanged.
            if (parts.Length < 4) return;

            AutozeroSignalIntensity = parts[0].ToDouble();
            SignalIntensity = parts[1].ToDouble();
            ReferenceIntensity = parts[2].ToDouble();
            PmtTemperature = parts[3].ToDouble();
        }
    }

    internal class SignalStartCommand : ControlCommand
    {
        public SignalStartCommand() : base("SIG_START")
        { }

        public override void ParseResponse(string response)
        {
        }
    }

    internal class StopCommand : ControlCommand
    {
        public StopCommand() : base("STOP")
        { }

        public override void ParseResponse(string response)
        {
        }
    }
}
