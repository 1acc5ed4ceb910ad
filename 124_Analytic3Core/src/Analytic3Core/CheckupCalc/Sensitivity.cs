/*
 * Holds the sensitivity results of one peak. Each value is stored in that peak's Extras through
 * WrapperBase with a display label, so it sits beside the PeakWrapper results for the same peak.
 * Only the calibration function is kept in a field, and it falls back to the peak's own function.
 */
using System;
using System.Reflection;
using Rennodex.Chromatogram.Model;

namespace Analytic3Core.CheckupCalc
{
  [Serializable]
  public class Sensitivity : WrapperBase
  {
    private readonly Peak _peak;
    private CalibrationFunction _calibrationFunction;

    public Sensitivity(Peak peak)
    {
      _peak = peak;
    }

    public CalibrationFunction SensitivityCalibrationFunction
    {
      // Returns the peak's CalibrationFunc until a function is assigned. Assigning null brings
      // back that fallback.
      get { return (_calibrationFunction ?? _peak.CalibrationFunc); }
      set { _calibrationFunction = value; }
    }

    /// <summary>
    /// Uses SensitivityClearable, a different attribute type from PeakWrapper's CheckupClearable.
    /// Reads use the GetValue overload that takes no fallback argument.
    /// </summary>
    [SensitivityClearable(double.NaN)]
    public double SensitivityValue
    {
      get { return GetValue<double>(MethodBase.GetCurrentMethod(), _peak.Extras, true); }
      set
      {
        Setvalue(MethodBase.GetCurrentMethod(), _peak.Extras, value, "Значение чувствительности анализа", true, "");
      }
    }

    [SensitivityClearable(double.NaN)]
    public double SensitivityAverageValue
    {
      get { return GetValue<double>(MethodBase.GetCurrentMethod(), _peak.Extras, true); }
      set
      {
        Setvalue(MethodBase.GetCurrentMethod(), _peak.Extras, value,
          "Среднее значение чувствительности анализа", true, "");
      }
    }

    [SensitivityClearable(double.NaN)]
    public double SensitivityNoise
    {
      get { return GetValue<double>(MethodBase.GetCurrentMethod(), _peak.Extras, true); }
      set
      {
        Setvalue(MethodBase.GetCurrentMethod(), _peak.Extras, value, "Шум на участке выхода пика", true, "");
      }
    }

    [SensitivityClearable(false)]
    public bool SensitivityIsNoiseNormal
    {
      // The attribute value false is what this flag is given for clearing.
      get { return GetValue<bool>(MethodBase.GetCurrentMethod(), _peak.Extras, true); }
      set
      {
        Setvalue(MethodBase.GetCurrentMethod(), _peak.Extras, value, "Шум в норме?", true, "");
      }
    }
  }
}
