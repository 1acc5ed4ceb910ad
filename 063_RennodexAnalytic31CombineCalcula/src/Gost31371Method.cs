/*
 * Declares a three-member enum for choosing the sample-processing algorithm, with
 * ResourceEnumConverter as its type converter.
 */
using System.ComponentModel;
using Rennodex.Analytic3.SourceProcess;

namespace Rennodex.Analytic31.Combine.Calculations
{
  #region Enums

  /// <summary>
  /// Алгоритм обработки образца. ГОСТ 31371.7-2020
  /// </summary>
  [TypeConverter(typeof(ResourceEnumConverter))]
  public enum Gost31371Method
  {
    /// <summary>
    /// Being zero, A is the enum's default value.
    /// </summary>
    A = 0,

    B = 1,

    V = 2,
  };

  #endregion
}
