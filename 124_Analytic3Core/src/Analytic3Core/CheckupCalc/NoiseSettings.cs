/*
 * Exposes the noise-measurement options of the checkup calculation as properties whose values live
 * in the process Extras rather than in fields. Each getter reads its value with a label, the group
 * "Checkup" and a fallback. Each setter writes its value and then raises a notification through
 * the handler chain held in fw. The setters keep UseGraphicInterval and FindIntervalWithMinNoise
 * from both being switched on. Handlers added through the overridden PropertyChanged event are the
 * ones the setters raise.
 */
using System.ComponentModel;
using System.Reflection;
using Rennodex.Chromatogram.Model.Helpers;
using Rennodex.Chromatogram.Model;

namespace Analytic3Core.CheckupCalc
{
  public class NoiseSettings : SettingsBase
  {
    private const string GROUP = "Checkup";
    /// <summary>
    /// Backing delegate for PropertyChanged. The custom accessors below update it, and every setter
    /// raises it.
    /// </summary>
    private PropertyChangedEventHandler fw;

    public NoiseSettings(Extras processExtras, Extras chromatogramExtras)
      : base(processExtras, chromatogramExtras)
    {
      // Runs only after the base constructor has run with both Extras bags.
      this.Init();
    }

    public double BeginNoiseInterval
    {
      get
      {
        // Reads from ProcessExtras, keyed by this getter's MethodBase. With nothing stored, the
        // start of 0.0 and the end fallback of 10.0 give a window 10 units wide.
        return CheckupExtraHelper.GetValue<double>(this.ProcessExtras, MethodBase.GetCurrentMethod(), "Начало интервала измерения шума", "Checkup", 0.0);
      }
      set
      {
        CheckupExtraHelper.SetValue<double>(this.ProcessExtras, MethodBase.GetCurrentMethod(), value);
        this.fw.Raise(this, "BeginNoiseInterval");
      }
    }

    public double EndNoiseInterval
    {
      get
      {
        return CheckupExtraHelper.GetValue<double>(this.ProcessExtras, MethodBase.GetCurrentMethod(), "Конец интервала измерения шума", "Checkup", 10.0);
      }
      set
      {
        CheckupExtraHelper.SetValue<double>(this.ProcessExtras, MethodBase.GetCurrentMethod(), value);
        this.fw.Raise(this, "EndNoiseInterval");
      }
    }

    public bool UseGraphicInterval
    {
      get
      {
        return CheckupExtraHelper.GetValue<bool>(this.ProcessExtras, MethodBase.GetCurrentMethod(), "Использовать интервал графика", "Checkup", true);
      }
      set
      {
        CheckupExtraHelper.SetValue<bool>(this.ProcessExtras, MethodBase.GetCurrentMethod(), value);
        // Turning the graphic interval on clears the search option. Example: setting true stores
        // true, then sets FindIntervalWithMinNoise to false. That setter raises its own
        // notification first and does not call back here, because it only reacts to true. This
        // property's notification follows. Setting false leaves the other option unchanged, so
        // both options can end up off.
        if (value)
          this.FindIntervalWithMinNoise = false;
        this.fw.Raise(this, "UseGraphicInterval");
      }
    }

    public bool FindIntervalWithMinNoise
    {
      get
      {
        return CheckupExtraHelper.GetValue<bool>(this.ProcessExtras, MethodBase.GetCurrentMethod(), "Искать интервал с минимальным шумом", "Checkup", false);
      }
      set
      {
        CheckupExtraHelper.SetValue<bool>(this.ProcessExtras, MethodBase.GetCurrentMethod(), value);
        // Mirror of the UseGraphicInterval setter: switching the search on turns the graphic
        // interval off.
        if (value)
          this.UseGraphicInterval = false;
        this.fw.Raise(this, "FindIntervalWithMinNoise");
      }
    }

    public bool FindWithSatisfactoryDrift
    {
      get
      {
        // Falls back to true, as AllowDrift does, when nothing is stored.
        return CheckupExtraHelper.GetValue<bool>(this.ProcessExtras, MethodBase.GetCurrentMethod(), "Искать с приемлемым дрейфом (по заводской методике поверки)?", "Checkup", true);
      }
      set
      {
        CheckupExtraHelper.SetValue<bool>(this.ProcessExtras, MethodBase.GetCurrentMethod(), value);
        this.fw.Raise(this, "FindWithSatisfactoryDrift");
      }
    }

    public bool AllowDrift
    {
      get
      {
        return CheckupExtraHelper.GetValue<bool>(this.ProcessExtras, MethodBase.GetCurrentMethod(), "Учитывать дрейф?", "Checkup", true);
      }
      set
      {
        CheckupExtraHelper.SetValue<bool>(this.ProcessExtras, MethodBase.GetCurrentMethod(), value);
        this.fw.Raise(this, "AllowDrift");
      }
    }

    public double IntervalLength
    {
      get
      {
        // Falls back to 10.0, the same value as the EndNoiseInterval fallback.
        return CheckupExtraHelper.GetValue<double>(this.ProcessExtras, MethodBase.GetCurrentMethod(), "Длина интервала мин", "Checkup", 10.0);
      }
      set
      {
        CheckupExtraHelper.SetValue<double>(this.ProcessExtras, MethodBase.GetCurrentMethod(), value);
        this.fw.Raise(this, "IntervalLength");
      }
    }

    /// <summary>
    /// Lock-free subscription. The accessor reads fw, builds the combined chain, and swaps it in
    /// only if fw still holds the value that was read. If another thread changed fw in the
    /// meantime, CompareExchange returns that newer value and the loop retries with it.
    /// </summary>
    public override event PropertyChangedEventHandler PropertyChanged
    {
      add
      {
        PropertyChangedEventHandler changedEventHandler;
        PropertyChangedEventHandler comparand = this.fw;
        do
        {
          changedEventHandler = comparand;
          comparand = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this.fw, (PropertyChangedEventHandler) System.Delegate.Combine(changedEventHandler, value), changedEventHandler);
        }
        while (comparand != changedEventHandler);
      }
      // Mirrors add. Delegate.Remove yields the chain without the handler, or null when it was the
      // only one, and the same compare-and-retry loop publishes the result.
      remove
      {
        PropertyChangedEventHandler changedEventHandler;
        PropertyChangedEventHandler comparand = this.fw;
        do
        {
          changedEventHandler = comparand;
          comparand = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this.fw, (PropertyChangedEventHandler) System.Delegate.Remove(changedEventHandler, value), changedEventHandler);
        }
        while (comparand != changedEventHandler);
      }
    }
  }
}
