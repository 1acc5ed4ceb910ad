/*
 * Collects every run of one substance from the calibration chromatograms and judges it against its
 * reference dictionary entry, RefComponent. The constructor records dictionary, detector and
 * function mismatches. ProcessComponent adds later runs of the same substance. The owner then
 * calls CheckConcentration before CalcRk, because CalcRk reads the Concentration and Uncertainty
 * that CheckConcentration sets and the remarks it writes. All findings pile up in Info.
 */
using System;
using Rennodex.IO.ProjectAccess;
using Rennodex.NaturalGas.Plugins.Utils;

namespace Rennodex.NaturalGas.Calculations.RFentaNix {
  public class RFentaNixGradCheckComponent : RFentaNixCommonComponent {
    /// <summary>Суммарная погрешность</summary>
    private double Uncertainty { get; set; }

    /// <summary>Концентрация, выраженная в мольных долях</summary>
    private double Concentration { get; set; }

    /// <summary>Расчетное значение RК, выраженное в %</summary>
    public double Rk { get; private set; }

    /// <summary>Норма для RК, выраженное в %, для возможности сравнения</summary>
    public double RkNorm { get; private set; }

    /// <summary>Информация о веществе</summary>
    public Remark<RFentaNixGradCheckComponentInfo> Info { get; private set; }

    /// <summary>Превышен лли вычесленный RK норму</summary>
    public bool IsRkAboveNorm {
      get {
        // Both values are rounded to 2 decimals first: Rk 1.004 against a norm of 1.0 gives 1.00
        // vs 1.00, which is not above. A NaN norm is never exceeded.
        return !double.IsNaN(RkNorm) && Helper.RoundMd(Rk, 2)     > Helper.RoundMd(RkNorm, 2);
      }
    }

    /// <summary>Конструктор, он же обработка компонента</summary>
    /// <param name="component">Компонент</param>
    public RFentaNixGradCheckComponent(Injection.Component component) : base(component) {
      // Both stay NaN unless CalcRk sets them, so substances that are not ПГС or not in the
      // dictionary report no RK.
      Rk = double.NaN;
      RkNorm = double.NaN;
      Info = new Remark<RFentaNixGradCheckComponentInfo>();
      // The first run also passes the validity filter. If it is rejected, Count stays 0 and the
      // owning list discards this entry.
      ProcessComponent(component);
      // For a substance missing from the dictionary, CheckConcentration and CalcRk also return at
      // once, so NotRFentaNix is the only remark.
      if (!RefComponent.IsTrueRFentaNixComponent) {
        Info += RFentaNixGradCheckComponentInfo.NotRFentaNix;
        return;
      }
      if (RefComponent.IsComponentOnMyDetector(component)) {
        if (!RefComponent.IsTrueFunction(component)) {
          // ПГС substances must use a Kmid·X function, and every other type must use lg(X).
          Info = Info + (RefComponent.TypeFunction == TypeFunction.ПГС ? RFentaNixGradCheckComponentInfo.NotKmidXFucntion : RFentaNixGradCheckComponentInfo.NotLgXFucntion);
          return;
        }
      } else {
        // The detector the substance belongs on is tested separately for FID and ДПР, so each
        // applicable flag is added.
        if (RefComponent.IsComponentOnMyDetector(Injection.DetectorType.FID)) {
          Info += RFentaNixGradCheckComponentInfo.NotFpd;
        }
        if (RefComponent.IsComponentOnMyDetector(Injection.DetectorType.ДПР)) {
          Info += RFentaNixGradCheckComponentInfo.NotTcd;
        }
      }
    }


    /// <summary>Перегружаемый метод для обработки компонента. Доабляет компонент в список, если компонент соответсвтует всем занчениям (данный класс расчитывается по 1 архиму). Если компонент - хотябы не тот - данный класс НЕ расчитывается</summary>
    /// <param name="component">Компонент</param>
    /// <returns>Найден ли компонент в данном классе</returns>
    public bool ProcessComponent(Injection.Component component) {
      // Returns true for the same substance even when the run is rejected, so the caller does not
      // open a second entry for it.
      if (!IsSameComponent(component)) {
        return false;
      }
      if (IsHaveValidConcentrationAndResponce(component)) {
        Components.Add(component);
      }
      return true;
    }


    /// <summary>Проверяет, есть ли в компоненте правильное значение расчетное, чтобы его добавлять в список компонентов</summary>
    /// <param name="component">Компонент</param>
    /// <returns>Есть все верные или нет</returns>
    private bool IsHaveValidConcentrationAndResponce(Injection.Component component) {
      // The predefined concentration and the response must each be neither NaN nor zero according
      // to Helper.IsEqual.
      return (!double.IsNaN(component.ConcentrationPredefined) &&
              !(Helper.IsEqual(component.ConcentrationPredefined, 0))) &&
              (!Helper.IsEqual(component.Response, 0)) &&
              !double.IsNaN(component.Response);
    }

    /// <summary>Проверка концентраций, запись информации о веществе в Info</summary>
    public void CheckConcentration() {
      if (!RefComponent.IsTrueRFentaNixComponent) {
        return;
      }
      TypeFunction typeFunction = RefComponent.TypeFunction;
      // Reset to NaN so the first run seeds both values. Later runs are compared with that first
      // run.
      Concentration = double.NaN;
      Uncertainty = double.NaN;
      var concentrationInRange = false;
      var isDifferentConcentration = false;
      var isDifferentGso = false;
      var isSetUncertainty = false;
      var concentrations = new double[Components.Count];
      int j = 0;
      foreach (Injection.Component component in Components) {
        if (double.IsNaN(Concentration)) {
          Concentration = component.ConcentrationPredefined;
          Uncertainty = component.Uncertainty;
        }
        // One run without uncertainty makes Uncertainty NaN for good and stops the uncertainty
        // comparison for ПГС.
        if (double.IsNaN(component.Uncertainty)) {
          Uncertainty = double.NaN;
          isSetUncertainty = true;
        }
        // ГСО runs are meant to differ, so their concentrations are collected for the ratio test.
        if (typeFunction == TypeFunction.ГСО) {
          if (!Helper.IsEqual(Concentration, component.ConcentrationPredefined)) {
            isDifferentConcentration = true;
          }
          concentrations[j++] = component.ConcentrationPredefined;
        }
        // ПГС runs must all share one concentration and one uncertainty. Comparison stops at the
        // first difference.
        if (typeFunction == TypeFunction.ПГС && !isDifferentGso) {
          if (!Helper.Same(Concentration, component.ConcentrationPredefined)) {
            isDifferentGso = true;
          }
          if ((!isSetUncertainty) && !Helper.Same(Uncertainty, component.Uncertainty)) {
            isDifferentGso = true;
          }
        }
        // A single run inside the recommended range is enough.
        concentrationInRange |= RefComponent.IsConcentrationInRange(component.ConcentrationPredefined);
      }
      if (typeFunction == TypeFunction.ГСО) {
        if (!isDifferentConcentration) {
          Info += RFentaNixGradCheckComponentInfo.Need2SetConcentration;
        } else {
          //Проверяем, не различаются ли соседние концентрации более чем в 10 раз
          Array.Sort(concentrations);
          for (int i = 1; i < concentrations.Length; i++) {
            // Sorted ascending, so each ratio is at least 1. For 0.01, 0.05 and 0.8 the ratios are
            // 5 and 16, which adds DifferentMore10 once.
            double temp = concentrations[i] / concentrations[i - 1];
            if (temp > 10) {
              Info += RFentaNixGradCheckComponentInfo.DifferentMore10;
              break;
            }
          }
        }
      }
      if (!concentrationInRange) {
        Info += RFentaNixGradCheckComponentInfo.ConcentrationNotInRange;
      }
      if (isDifferentGso && typeFunction == TypeFunction.ПГС) {
        Info += RFentaNixGradCheckComponentInfo.DifferentGso;
      }
      if (isSetUncertainty) {
        Info += RFentaNixGradCheckComponentInfo.UncertaintyNotSet;
      }
    }

    /// <summary>Расчет RK</summary>
    public void CalcRk() {
      if (!RefComponent.IsTrueRFentaNixComponent) {
        return;
      }
      if (RefComponent.TypeFunction == TypeFunction.ПГС) {
        double lgMax, lgMin;
        bool b = CalcKMid(out lgMin, out lgMax);
        if (b) {
          // Spread of the log values relative to Kmid, in percent: lgMin 0.98, lgMax 1.02 and Kmid
          // 1.0 give 4.
          Rk = (lgMax - lgMin) / Kmid * 100;
        }
        // The norm is the relative uncertainty in percent: 0.02 at a concentration of 1.0 gives 2.
        // It stays NaN when runs differ or none is in range, so RkAboveNorm is not raised then.
        RkNorm = Info.IsIntersect(RFentaNixGradCheckComponentInfo.DifferentGso) || Info.IsIntersect(RFentaNixGradCheckComponentInfo.ConcentrationNotInRange)?
          double.NaN : 100 * Uncertainty / Concentration;
        if (IsRkAboveNorm && (!double.IsNaN(RkNorm))) {
          Info += RFentaNixGradCheckComponentInfo.RkAboveNorm;
        }
        // A ПГС substance needs exactly three accepted calibrations. Two or four both raise
        // Not3Grad.
        if (Count != 3) {
          Info += RFentaNixGradCheckComponentInfo.Not3Grad;
        }
      }
    }
  }
}
