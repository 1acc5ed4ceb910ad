/*
 * Extension methods that turn gas and temperature channel values into fixed byte codes, and
 * temperature channels into thermostat values. Gas channels map to 16–21 with 30 and 31 for the
 * two extra channels, and temperature channels map to 32–36 with 46 and 47.
 */
namespace Rennodex.Panel.PM2.Helpers;

public static class AddressHelper
{
    public static byte GetAddress(this Gases gases)
    {
        switch (gases)
        {
            case Gases.Air: return 21;
            case Gases.Hydrogen: return 20;
            case Gases.Gas3: return 19;
            case Gases.Gas2: return 18;
            case Gases.Gas1: return 17;
            case Gases.Gas0: return 16;
            case Gases.CommonChannel: return 31;
            case Gases.AdditionalData: return 30;
            // Any unlisted value, including a number cast to Gases, yields 0 instead of throwing.
            default: return 0;
        }
    }

    public static byte GetAddress(this Temperatures thermostats)
    {
        switch (thermostats)
        {
            case Temperatures.Td2: return 36;
            case Temperatures.Ti2: return 35;
            case Temperatures.Td1: return 34;
            case Temperatures.Ti1: return 33;
            case Temperatures.To: return 32;
            case Temperatures.CommonChannel: return 46;
            case Temperatures.AdditionalData: return 47;
            // As above, unlisted values yield 0.
            default: return 0;
        }
    }

    public static Thermostats GetThermostat(this Temperatures temps)
    {
        switch (temps)
        {
            case Temperatures.Td2: return Thermostats.DetectorThermostat2;
            case Temperatures.Ti2: return Thermostats.InletThermostat2;
            case Temperatures.Td1: return Thermostats.DetectorThermostat1;
            case Temperatures.Ti1: return Thermostats.InletThermostat1;
            case Temperatures.To: return Thermostats.Oven;
            // CommonChannel, AdditionalData and any other unlisted value have no thermostat and
            // throw a plain Exception.
            default: throw new Exception();
        }
    }
}
