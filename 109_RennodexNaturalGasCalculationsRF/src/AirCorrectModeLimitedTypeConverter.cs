/*
 * Narrows the inherited air-correction type converter's drop-down to two choices, AirSeparate and
 * NoAirSeparate, whatever the context; everything else comes from AirCorrectModeTypeConverter.
 */
using System.ComponentModel;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;
using Rennodex.NaturalGas.Calculations.GOST31371P7.UI.Design;

namespace Rennodex.NaturalGas.Calculations.RFentaNix
{
    public class AirCorrectModeLimitedTypeConverter : AirCorrectModeTypeConverter
    {
        public override TypeConverter.StandardValuesCollection GetStandardValues(
            ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(
                new[] { AirCorrectMode.AirSeparate, AirCorrectMode.NoAirSeparate });
        }
    }
}
