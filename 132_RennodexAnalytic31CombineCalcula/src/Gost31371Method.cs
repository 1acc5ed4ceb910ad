/*
 * Names the three calculation methods, A, B and V, that Gost31371DataProvider.Method holds, with
 * conversion handled by ResourceEnumConverter.
 */
namespace Rennodex.Analytic31.Combine.Calculations
{
    using System.ComponentModel;

    using Rennodex.Analytic3.SourceProcess;

    using Rennodex.Analytic31.CommonClasses;

    /// <summary>
    /// The gost 31371 3 method.
    /// </summary>
    [TypeConverter(typeof(ResourceEnumConverter))]
    public enum Gost31371Method
    {
        A,

        B, 

        V
    }
}
