/*
 * Presents one chromatogram peak to the checkup calculation, together with wrappers for its
 * channel and chromatogram and its component. Basic peak data are read straight from the wrapped
 * Peak. Every checkup result is stored in the peak's Extras through the WrapperBase helpers, each
 * with a fallback for when nothing is stored and a display label. A Sensitivity object that writes
 * into the same Extras is created on first use. Clear resets this wrapper and then that object,
 * using a single attribute type for both.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using Rennodex.Chromatogram.Model;

namespace Analytic3Core.CheckupCalc
{
  [DebuggerDisplay("{Name}")]
  [Serializable]
  public class PeakWrapper : WrapperBase
  {
    /// <summary>
    /// Cache for the Sensitivity property. It stays null until the property is first read.
    /// </summary>
    private Sensitivity _sensitivity;

    /// <summary>
    /// Only the constructor sets this. Every delegating and stored property below goes through
    /// Peak, so it must be non-null before any of them is read.
    /// </summary>
    public Peak Peak { get; private set; }

    public ChannelWrapper Channel { get; private set; }

    /// <summary>
    /// Component and Chromatogram are assigned here but have public setters, so they can be
    /// replaced later. Peak and Channel cannot be replaced from outside.
    /// </summary>
    public PeakWrapper(Peak peak, ChannelWrapper channel, Component component, ChromatogramWrapper chromatogram)
    {
      this.Peak = peak;
      this.Channel = channel;
      this.Component = component;
      this.Chromatogram = chromatogram;
    }

    public ChromatogramWrapper Chromatogram { get; set; }

    /// <summary>
    /// The constructor does not set this, so it stays null until assigned.
    /// </summary>
    public List<PeakWrapper> AnormalPeaks { get; set; }

    public Sensitivity Sensitivity
    {
      get
      {
        // Creates the Sensitivity for this Peak on first read and reuses it afterwards. All
        // readers therefore share one instance, including state kept only in that object, such as
        // an assigned calibration function.
        return this._sensitivity ?? (this._sensitivity = new Sensitivity(this.Peak));
      }
    }

    public Component Component { get; set; }

    public bool IsPermanent
    {
      get
      {
        // These delegating properties read Peak again on every call, so they follow later changes
        // to the wrapped peak.
        return this.Peak.IsPermanent;
      }
    }

    public string Name
    {
      get
      {
        // Name is also the text that the DebuggerDisplay attribute shows for this wrapper.
        return this.Peak.Name;
      }
    }

    public PeakConcentration Concentration
    {
      get
      {
        return this.Peak.Concentration;
      }
    }

    public PeakCalculation Calculation
    {
      get
      {
        return this.Peak.Calculation;
      }
    }

    public PeakPoints Points
    {
      get
      {
        return this.Peak.Points;
      }
    }

    public bool IsLeading
    {
      get
      {
        // Stored in Peak.Extras under this getter's MethodBase, with false as the fallback. Unlike
        // the result properties below, it has no CheckupClearable attribute.
        return WrapperBase.GetValue<bool>(MethodBase.GetCurrentMethod(), this.Peak.Extras, false, true);
      }
      set
      {
        this.Setvalue<bool>(MethodBase.GetCurrentMethod(), this.Peak.Extras, value, "Ведущий компонент?", true, "");
      }
    }

    /// <summary>
    /// The attribute argument NaN equals the getter's fallback, as it does for every
    /// CheckupClearable property here. NaN fails every comparison, so unset values must be tested
    /// with double.IsNaN.
    /// </summary>
    [CheckupClearable(double.NaN)]
    public double AnalysisSensivity
    {
      get
      {
        return WrapperBase.GetValue<double>(MethodBase.GetCurrentMethod(), this.Peak.Extras, double.NaN, true);
      }
      set
      {
        this.Setvalue<double>(MethodBase.GetCurrentMethod(), this.Peak.Extras, value, "Чувствительность анализа", true, "");
      }
    }

    [CheckupClearable(double.NaN)]
    public double DetectingLimit
    {
      get
      {
        return WrapperBase.GetValue<double>(MethodBase.GetCurrentMethod(), this.Peak.Extras, double.NaN, true);
      }
      set
      {
        this.Setvalue<double>(MethodBase.GetCurrentMethod(), this.Peak.Extras, value, "Предел детектирования", true, "");
      }
    }

    [CheckupClearable("")]
    public string DetectingLimitUnits
    {
      get
      {
        return WrapperBase.GetValue<string>(MethodBase.GetCurrentMethod(), this.Peak.Extras, "", true);
      }
      set
      {
        this.Setvalue<string>(MethodBase.GetCurrentMethod(), this.Peak.Extras, value, "Единицы измерения предела детектирования", true, "");
      }
    }

    [CheckupClearable(true)]
    public bool IsDetectingLimitNormal
    {
      get
      {
        // Falls back to true, so a peak with no stored value reads as having a normal detecting
        // limit. The three anormal flags below fall back to false instead.
        return WrapperBase.GetValue<bool>(MethodBase.GetCurrentMethod(), this.Peak.Extras, true, true);
      }
      set
      {
        this.Setvalue<bool>(MethodBase.GetCurrentMethod(), this.Peak.Extras, value, "Предел детектирования в норме?", true, "");
      }
    }

    [CheckupClearable(double.NaN)]
    public double AverageDetectingLimit
    {
      get
      {
        return WrapperBase.GetValue<double>(MethodBase.GetCurrentMethod(), this.Peak.Extras, double.NaN, true);
      }
      set
      {
        this.Setvalue<double>(MethodBase.GetCurrentMethod(), this.Peak.Extras, value, "Средний предел детектирования", true, "");
      }
    }

    [CheckupClearable(double.NaN)]
    public double AverageAnalysisSensivity
    {
      get
      {
        return WrapperBase.GetValue<double>(MethodBase.GetCurrentMethod(), this.Peak.Extras, double.NaN, true);
      }
      set
      {
        this.Setvalue<double>(MethodBase.GetCurrentMethod(), this.Peak.Extras, value, "Средняя чувствительность анализа", true, "");
      }
    }

    [CheckupClearable(false)]
    public bool IsTimeAnormal
    {
      get
      {
        return WrapperBase.GetValue<bool>(MethodBase.GetCurrentMethod(), this.Peak.Extras, false, true);
      }
      set
      {
        this.Setvalue<bool>(MethodBase.GetCurrentMethod(), this.Peak.Extras, value, "Время анормально?", true, "");
      }
    }

    [CheckupClearable(false)]
    public bool IsAreaAnormal
    {
      get
      {
        return WrapperBase.GetValue<bool>(MethodBase.GetCurrentMethod(), this.Peak.Extras, false, true);
      }
      set
      {
        this.Setvalue<bool>(MethodBase.GetCurrentMethod(), this.Peak.Extras, value, "Площадь анормальна?", true, "");
      }
    }

    [CheckupClearable(false)]
    public bool IsHeightAnormal
    {
      get
      {
        return WrapperBase.GetValue<bool>(MethodBase.GetCurrentMethod(), this.Peak.Extras, false, true);
      }
      set
      {
        this.Setvalue<bool>(MethodBase.GetCurrentMethod(), this.Peak.Extras, value, "Высота анормальна?", true, "");
      }
    }

    /// <summary>
    /// Averages and deviations come in plain and WithoutAnormals pairs. Each is a separate Extras
    /// entry, so writing one leaves its partner unchanged.
    /// </summary>
    [CheckupClearable(double.NaN)]
    public double AverageHeightWithoutAnormals
    {
      get
      {
        return WrapperBase.GetValue<double>(MethodBase.GetCurrentMethod(), this.Peak.Extras, double.NaN, true);
      }
      set
      {
        this.Setvalue<double>(MethodBase.GetCurrentMethod(), this.Peak.Extras, value, "Средняя высота с исключением анормальных пиков", true, "");
      }
    }

    [CheckupClearable(double.NaN)]
    public double AverageAreaWithoutAnormals
    {
      get
      {
        return WrapperBase.GetValue<double>(MethodBase.GetCurrentMethod(), this.Peak.Extras, double.NaN, true);
      }
      set
      {
        this.Setvalue<double>(MethodBase.GetCurrentMethod(), this.Peak.Extras, value, "Средняя площадь с исключением анормальных пиков", true, "");
      }
    }

    [CheckupClearable(double.NaN)]
    public double AverageTimeWithoutAnormals
    {
      get
      {
        return WrapperBase.GetValue<double>(MethodBase.GetCurrentMethod(), this.Peak.Extras, double.NaN, true);
      }
      set
      {
        this.Setvalue<double>(MethodBase.GetCurrentMethod(), this.Peak.Extras, value, "Среднее время с исключением анормальных пиков", true, "");
      }
    }

    [CheckupClearable(double.NaN)]
    public double AverageHeight
    {
      get
      {
        return WrapperBase.GetValue<double>(MethodBase.GetCurrentMethod(), this.Peak.Extras, double.NaN, true);
      }
      set
      {
        this.Setvalue<double>(MethodBase.GetCurrentMethod(), this.Peak.Extras, value, "Средняя высота", true, "");
      }
    }

    [CheckupClearable(double.NaN)]
    public double AverageArea
    {
      get
      {
        return WrapperBase.GetValue<double>(MethodBase.GetCurrentMethod(), this.Peak.Extras, double.NaN, true);
      }
      set
      {
        this.Setvalue<double>(MethodBase.GetCurrentMethod(), this.Peak.Extras, value, "Средняя площадь", true, "");
      }
    }

    [CheckupClearable(double.NaN)]
    public double AverageTime
    {
      get
      {
        return WrapperBase.GetValue<double>(MethodBase.GetCurrentMethod(), this.Peak.Extras, double.NaN, true);
      }
      set
      {
        this.Setvalue<double>(MethodBase.GetCurrentMethod(), this.Peak.Extras, value, "Среднее время", true, "");
      }
    }

    /// <summary>
    /// The relative deviations and the absolute TimeMDS, AreaMDS and HeightMDS further down are
    /// stored independently. Nothing in this class derives one from the other.
    /// </summary>
    [CheckupClearable(double.NaN)]
    public double TimeRelativeMDS
    {
      get
      {
        return WrapperBase.GetValue<double>(MethodBase.GetCurrentMethod(), this.Peak.Extras, double.NaN, true);
      }
      set
      {
        this.Setvalue<double>(MethodBase.GetCurrentMethod(), this.Peak.Extras, value, "Относительное СКО времени удерживания", true, "");
      }
    }

    [CheckupClearable(double.NaN)]
    public double AreaRelativeMDS
    {
      get
      {
        return WrapperBase.GetValue<double>(MethodBase.GetCurrentMethod(), this.Peak.Extras, double.NaN, true);
      }
      set
      {
        this.Setvalue<double>(MethodBase.GetCurrentMethod(), this.Peak.Extras, value, "Относительное СКО площади", true, "");
      }
    }

    [CheckupClearable(double.NaN)]
    public double HeightRelativeMDS
    {
      get
      {
        return WrapperBase.GetValue<double>(MethodBase.GetCurrentMethod(), this.Peak.Extras, double.NaN, true);
      }
      set
      {
        this.Setvalue<double>(MethodBase.GetCurrentMethod(), this.Peak.Extras, value, "Относительное СКО высоты", true, "");
      }
    }

    [CheckupClearable(double.NaN)]
    public double TimeRelativeMDSWithoutAnormals
    {
      get
      {
        return WrapperBase.GetValue<double>(MethodBase.GetCurrentMethod(), this.Peak.Extras, double.NaN, true);
      }
      set
      {
        this.Setvalue<double>(MethodBase.GetCurrentMethod(), this.Peak.Extras, value, "Относительное СКО времени удерживани  с исключением анормальных пиков", true, "");
      }
    }

    [CheckupClearable(double.NaN)]
    public double AreaRelativeMDSWithoutAnormals
    {
      get
      {
        return WrapperBase.GetValue<double>(MethodBase.GetCurrentMethod(), this.Peak.Extras, double.NaN, true);
      }
      set
      {
        this.Setvalue<double>(MethodBase.GetCurrentMethod(), this.Peak.Extras, value, "Относительное СКО площади  с исключением анормальных пиков", true, "");
      }
    }

    [CheckupClearable(double.NaN)]
    public double HeightRelativeMDSWithoutAnormals
    {
      get
      {
        return WrapperBase.GetValue<double>(MethodBase.GetCurrentMethod(), this.Peak.Extras, double.NaN, true);
      }
      set
      {
        this.Setvalue<double>(MethodBase.GetCurrentMethod(), this.Peak.Extras, value, "Относительное СКО высоты  с исключением анормальных пиков", true, "");
      }
    }

    [CheckupClearable(double.NaN)]
    public double TimeMDS
    {
      get
      {
        return WrapperBase.GetValue<double>(MethodBase.GetCurrentMethod(), this.Peak.Extras, double.NaN, true);
      }
      set
      {
        this.Setvalue<double>(MethodBase.GetCurrentMethod(), this.Peak.Extras, value, "СКО времени удерживания", true, "");
      }
    }

    [CheckupClearable(double.NaN)]
    public double AreaMDS
    {
      get
      {
        return WrapperBase.GetValue<double>(MethodBase.GetCurrentMethod(), this.Peak.Extras, double.NaN, true);
      }
      set
      {
        this.Setvalue<double>(MethodBase.GetCurrentMethod(), this.Peak.Extras, value, "СКО площади", true, "");
      }
    }

    [CheckupClearable(double.NaN)]
    public double HeightMDS
    {
      get
      {
        return WrapperBase.GetValue<double>(MethodBase.GetCurrentMethod(), this.Peak.Extras, double.NaN, true);
      }
      set
      {
        this.Setvalue<double>(MethodBase.GetCurrentMethod(), this.Peak.Extras, value, "СКО высоты", true, "");
      }
    }

    /// <summary>
    /// Has no CheckupClearable attribute, like IsLeading. It reads false until a value is stored.
    /// </summary>
    public bool IsCheckup
    {
      get
      {
        return WrapperBase.GetValue<bool>(MethodBase.GetCurrentMethod(), this.Peak.Extras, false, true);
      }
      set
      {
        this.Setvalue<bool>(MethodBase.GetCurrentMethod(), this.Peak.Extras, value, "Компонент участвует в расчёте?", true, "");
      }
    }

    /// <summary>
    /// Resets this wrapper's properties through the base, then passes the same attribute type on to
    /// Sensitivity. Reading Sensitivity here creates it if it has not been used yet, so Clear
    /// always reaches a Sensitivity instance.
    /// </summary>
    public override void Clear(Type clearableAttributeType)
    {
      base.Clear(clearableAttributeType);
      this.Sensitivity.Clear(clearableAttributeType);
    }
  }
}
