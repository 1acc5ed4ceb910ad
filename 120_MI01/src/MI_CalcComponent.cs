/*
 * Holds one component's results across all injections (Points) and computes its mean
 * concentration, spread, uncertainty and accuracy flags. Name, Order, Identity, DicComponent and
 * OriginalGroup return a locally set value when one exists and otherwise fall back to BaseElement.
 * MiCalc (or CalcRj) accumulates Xi of every point, sets Rj and Xmid, runs CheckMono, and compares
 * Rj against a norm taken from the dictionary component. MiCalc then computes uncertainty through
 * CalcUndefines. CalcAccuracy reads Xmid, XNorm, UndefinesAbs and ConcentrationPredefined, so it
 * belongs after MiCalc and FillPredefinedConcentration. NormalizeRemarks.Mono is a scratch flag:
 * CheckMono sets it, the Rj check reads it, and the end of the calculation clears it.
 */
using System;
using System.Collections.Generic;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;
using Rennodex.NaturalGas.Plugins.Base;
using Rennodex.NaturalGas.Plugins.Utils;
using MI_01.Calc;
using MI_01.Calc.GradCheck;
using System.Linq;

namespace MI_01
{
    public class MI_CalcComponent : BaseGroup<MI_Component>
    {
        private MIDicComponent _miDicComponent;
        /// <summary>
        /// NaN marks "not set", so Order falls back to the base component's Double0 until a value
        /// is assigned.
        /// </summary>
        private double _order = double.NaN;
        private bool _identifySetup;
        /// <summary>
        /// An enum cannot be null, so _identifySetup records whether Identity was ever assigned;
        /// until then BaseElement.Identity is returned.
        /// </summary>
        private IdentityMethod _identity;
        private string _name;
        private string _originalGroup;
        private double _xmid;

        public MIDicComponent DicComponent
        {
            get { return _miDicComponent ?? BaseElement.DicComponent; }
            set { _miDicComponent = value; }
        }

        /// <summary>
        /// Порядок вывода компонента
        /// </summary>
        public double Order
        {
            get { return !double.IsNaN(_order) ? _order : BaseElement.BaseComponent.BaseComponent.Double0; }
            set { _order = value; }
        }

        /// <summary>
        /// Способ идентификации
        /// </summary>
        public IdentityMethod Identity
        {
            get { return _identifySetup ? _identity : BaseElement.Identity; }
            set
            {
                _identifySetup = true;
                _identity = value;
            }
        }

        /// <summary>
        /// Имя компонента
        /// </summary>
        public String Name
        {
            get { return _name ?? BaseElement.Name; }
            set { _name = value; }
        }

        /// <summary>
        ///  Оригинальная группа
        /// </summary>
        public String OriginalGroup
        {
            // Unlike the other fallbacks, this one tolerates a null BaseElement and then returns
            // null.
            get { return _originalGroup ?? (!ReferenceEquals(BaseElement, null) ? BaseElement.BaseComponent.BaseComponent.Group : null); }
            set { _originalGroup = value; }
        }

        /// <summary>
        ///  Фиктивный компонент
        /// </summary>
        public bool IsFake { get; set; }

        /// <summary>
        /// Размах
        /// </summary>
        public double Rj { get; private set; }

        /// <summary>
        /// Норма размаха
        /// </summary>
        public double RjNorm { get; private set; }

        /// <summary>
        /// Среднее значение концентрации
        /// </summary>
        public double Xmid
        {
            get { return _xmid; }
            // Assigning Xmid also overwrites XNorm, so any later normalization must assign XNorm
            // after the mean is set.
            set
            {
                _xmid = value;
                XNorm = value;
            }
        }

        /// <summary>
        /// Нормализованное значение концентрации
        /// </summary>
        public double XNorm { get; set; }

        /// <summary>
        /// Мольная доля компонента в пробе (от 0 до 1)
        /// </summary>
        public double MolarAmount => XNorm;

        /// <summary>
        /// Массовая доля компонента в пробе (от 0 до 1)
        /// </summary>
        public double MassAmount { get; set; }

        /// <summary>
        /// Объямная доля компонента в пробе (от 0 до 1)
        /// </summary>
        public double XVolume { get; set; }

        /// <summary>
        /// Неопределенность методики MI абсолютное значение в мольных долях (от 0 до 1)
        /// </summary>
        public double UndefinesVolumeAbs { get; set; }

        /// <summary>
        /// Неопределенность методики MI относительное значение в (%)
        /// </summary>
        public double UndefinesVolumeRel { get; set; }

        /// <summary>
        /// Неопределенность методики MI абсолютное значение в мольных долях (от 0 до 1)
        /// </summary>
        public double UndefinesAbs { get; private set; }

        /// <summary>
        /// Неопределенность методики MI относительное значение в (%)
        /// </summary>
        public double UndefinesRel { get; private set; }

        /// <summary>
        /// Ошибки в исходных данных проб
        /// </summary>
        public MISourceRemarks SourceRemarks { get; private set; }

        /// <summary>
        /// Ошибки в нормализации
        /// </summary>
        public MINormalizeRemarks NormalizeRemarks { get; private set; }

        /// <summary>
        /// Ошибки в допустимости
        /// </summary>
        public MIAccuracyRemarks AccuracyRemarks { get; private set; }

        /// <summary>
        /// CONC - Концентрация задания
        /// </summary>
        public double ConcentrationPredefined { get; set; }

        /// <summary>
        /// ΔX Модуль расхождения что для анализатора
        /// </summary>
        public double DeltaX { get; private set; }

        /// <summary>
        /// Sets the absolute uncertainty directly and derives the relative one from Xmid. For
        /// example, 0.02 with Xmid 0.9 gives UndefinesRel ≈ 2.22 %.
        /// </summary>
        public void SetUndefinesAbsForMethane(double value)
        {
            UndefinesAbs = value;
            CalcRelUndefines();
        }

        private void CalcRelUndefines()
        {
            UndefinesRel = 100.0 * UndefinesAbs / Xmid;
        }

        /// <summary>
        /// Получить концентрацию для компонента
        /// </summary>
        public void CalcConcentration()
        {
            // Each point computes its own Xi; see MI_Component.Calc.
            foreach (var mi_Component in Points)
                mi_Component.Calc();
        }

        /// <summary>
        /// Выполнить проверку на монолинейную пробу
        /// </summary>
        /// <param name="roundDigit"></param>
        public void CheckMono(Int32 roundDigit)
        {
            // Both guards leave NormalizeRemarks untouched, so an earlier Mono flag is neither set
            // nor cleared here.
            if (Helper.Round(Xmid, roundDigit) >= 0.01) return; // Проверка допустима только если < 0.01
            if (Points.Count < 5) return; // Проверку имеет смысл делать только если проб более 5
            //Сортирую по номеру пробы
            var sort = Helper.Sort(Points, new Helper.Comparer<MI_Component>(delegate(MI_Component m1, MI_Component m2) { return m1.Injection.InjectionTime.CompareTo(m2.Injection.InjectionTime); }));
            Double? tlast = null;
            Boolean? tincreace = null; // true - возрастающая точка, false - нисходящая точка
            foreach (var mi_Component in sort)
            {
                double ti = mi_Component.Xi;
                // The first value only seeds tlast. Equal neighbours never fix a direction, so the
                // direction comes from the first strict change.
                if (tlast == null)
                    tlast = ti;
                else
                    if (tincreace == null)
                    {
                        // еще предыдущая точка была либо начальной либо равной
                        if (ti > tlast)
                            tincreace = true;
                        else
                            if (ti < tlast)
                                tincreace = false;
                    }
                    else
                    {
                        // After the direction is fixed, a single step the other way stops the
                        // check. For example, 0.003, 0.005, 0.004 returns here, while 0.003,
                        // 0.004, 0.004, 0.006, 0.007 runs to the end as increasing.
                        if (tincreace.Value && ti < tlast || !tincreace.Value && ti > tlast)
                            return; // Проверка прервана - напрвление изменения концентрации не постоянен - проба полилинейная
                    }
                tlast = ti;
            }
            //Если обход был - то проба монолинейная
            if (tincreace != null)
                NormalizeRemarks |= MINormalizeRemarks.Mono;
        }

        /// <summary>
        /// Repeats the spread part of MiCalc using the already stored Xmid, without touching the
        /// mean or uncertainty.
        /// </summary>
        public void CalcRj(Int32 roundDigit, Calculation.OSKORange oskoRange)
        {
            var range = new RangeClass();
            foreach (var mi_Component in Points)
            {
                double x = mi_Component.Xi;
                range.AddValue(x);
            }

            Rj = range.Rj;
            CheckMono(roundDigit);
            if (DicComponent.IsTrueMIComponent)
            {
                var x0 = Xmid;
                // The norm is 2.8 times the dictionary SKO at the mean. Both values are rounded
                // with Helper.RoundMd to 2 before the comparison.
                if (DicComponent.RjConcentrationRange.ValueInRange(x0))
                {
                    RjNorm = 2.8 * DicComponent.GetSKO(x0);
                    if (Helper.RoundMd(Rj, 2) > Helper.RoundMd(RjNorm, 2))
                    {
                        SourceRemarks |= MISourceRemarks.RjAboveNorm;

                        // An exceeded norm on a monotonic low-concentration series is reported as
                        // Mono. Otherwise, with at least 5 points and a rounded mean under 0.01,
                        // it is reported as NoControlled and any earlier Mono remark is removed.
                        if ((NormalizeRemarks & MINormalizeRemarks.Mono) != 0)
                            SourceRemarks |= MISourceRemarks.Mono;
                        else
                        if (Points.Count >= 5 && Helper.Round(Xmid, roundDigit) < 0.01)
                        {
                            SourceRemarks |= MISourceRemarks.NoControlled;
                            SourceRemarks &= ~MISourceRemarks.Mono;
                        }
                    }
                }
                else
                {
                    // Outside the range, the norm is still computed for a mean above the minimum
                    // (FromLow) or below the maximum (ToHi); otherwise it is NaN. Each case
                    // returns, so the Mono reset at the end of the method is not reached on this
                    // path, and no NoRj remark is added here.
                    switch (oskoRange)
                    {
                        case Calculation.OSKORange.FromLow:
                            RjNorm = x0 >= DicComponent.RjConcentrationRange.MinValue ? 2.8 * DicComponent.GetSKO(x0) : double.NaN;
                            return;
                        case Calculation.OSKORange.InRange:
                            RjNorm = double.NaN;
                            return;
                        case Calculation.OSKORange.ToHi:
                            RjNorm = x0 <= DicComponent.RjConcentrationRange.MaxValue ? 2.8 * DicComponent.GetSKO(x0) : double.NaN;
                            return;
                    }
                }
            }
            else
            {
                SourceRemarks |= MISourceRemarks.NoMIComponent;
                RjNorm = double.NaN;
            }

            NormalizeRemarks &= ~MINormalizeRemarks.Mono;
        }

        /// <summary>
        /// Resets all uncertainties to NaN first. CalcUndefines only fills UndefinesAbs while it is
        /// still NaN, so a value from the weighted path below takes precedence.
        /// </summary>
        public void MiCalc(Int32 round, Calculation.OSKORange oskoRange, Calculation.UndefinesFHP undefinesFhp)
        {
            UndefinesAbs = double.NaN;
            UndefinesRel = double.NaN;

            UndefinesVolumeAbs = double.NaN;
            UndefinesVolumeRel = double.NaN;

            var range = new RangeClass();
            var noUndefines = true;
            var u = 0.0;
            var sumW = 0.0;

            foreach (var mi_Component in Points)
            {
                double x = mi_Component.Xi;
                range.AddValue(x);
                var undefines = mi_Component.Udefines;
                // A single point without uncertainty turns off the weighted mean for the whole
                // component.
                if (Helper.IsZeroOrNanValue(undefines))
                    noUndefines = !true;

                // Weights are 1/u². For x=1.0, u=0.1 and x=1.2, u=0.2 the weights are 100 and 25,
                // giving u=130 and sumW=125.
                undefines = 1.0 / (undefines * undefines);
                u += (x * undefines);
                sumW += undefines;
            }

            Rj = range.Rj;
            Xmid = range.Xmid;
            // CheckMono tests the mean of these points, so it runs once Xmid is set.
            CheckMono(round);

            // Same spread check as CalcRj, except that an out-of-range mean falls through to the
            // NoRj remark and to the uncertainty step.
            if (DicComponent.IsTrueMIComponent)
            {
                var x0 = range.Xmid;
                if (DicComponent.RjConcentrationRange.ValueInRange(x0))
                {
                    RjNorm = 2.8 * DicComponent.GetSKO(x0);
                    if (Helper.RoundMd(Rj, 2) > Helper.RoundMd(RjNorm, 2))
                    {
                        SourceRemarks |= MISourceRemarks.RjAboveNorm;

                        if ((NormalizeRemarks & MINormalizeRemarks.Mono) != 0)
                            SourceRemarks |= MISourceRemarks.Mono;
                        else
                        if (Points.Count >= 5 && Helper.Round(Xmid, round) < 0.01)
                        {
                            SourceRemarks |= MISourceRemarks.NoControlled;
                            SourceRemarks &= ~MISourceRemarks.Mono;
                        }
                    }
                }
                else
                {
                    switch (oskoRange)
                    {
                        case Calculation.OSKORange.FromLow:
                            RjNorm = x0 >= DicComponent.RjConcentrationRange.MinValue ? 2.8 * DicComponent.GetSKO(x0) : double.NaN;
                            break;
                        case Calculation.OSKORange.InRange:
                            RjNorm = double.NaN;
                            break;
                        case Calculation.OSKORange.ToHi:
                            RjNorm = x0 <= DicComponent.RjConcentrationRange.MaxValue ? 2.8 * DicComponent.GetSKO(x0) : double.NaN;
                            break;
                    }

                    if (double.IsNaN(RjNorm))
                        SourceRemarks |= MISourceRemarks.NoRj;
                }
            }
            else
            {
                RjNorm = double.NaN;
                SourceRemarks |= MISourceRemarks.NoMIComponent;
            }

            // With ByMethod0 and every point carrying an uncertainty, Xmid becomes the weighted
            // mean Σ(x/u²)/Σ(1/u²). In the example above that is 130/125 = 1.04, and with
            // CountPoints of 2, UndefinesAbs = √(2/125) ≈ 0.126.
            if (Identity == IdentityMethod.ByMethod0)
            {
                if (noUndefines)
                {
                    Xmid = u / sumW;
                    UndefinesAbs = Math.Sqrt(CountPoints / sumW);
                }
                else
                    Xmid = range.Xmid;
            }

            CalcUndefines(undefinesFhp);
            NormalizeRemarks &= ~MINormalizeRemarks.Mono;
        }

        /// <summary>
        /// Only a dictionary MI component without an uncertainty yet gets one from the dictionary.
        /// Outside RjConcentrationRange, undefinesFhp picks zero, NaN, the value at the nearer
        /// border, or the dictionary formula applied at XNorm anyway.
        /// </summary>
        public void CalcUndefines(Calculation.UndefinesFHP undefinesFhp)
        {
            if (DicComponent.IsTrueMIComponent && double.IsNaN(UndefinesAbs))
            {
                var range = DicComponent.RjConcentrationRange;
                if (range.ValueInRange(XNorm))
                    UndefinesAbs = DicComponent.GetCalcUndefines(XNorm);
                else
                    switch (undefinesFhp)
                    {
                        case Calculation.UndefinesFHP.Zero:
                        case Calculation.UndefinesFHP.Nan:
                            UndefinesAbs = undefinesFhp == Calculation.UndefinesFHP.Zero ? 0 : double.NaN;
                            break;
                        case Calculation.UndefinesFHP.ByBorder:
                            // ByBorder uses MinValue for a concentration below the range and
                            // MaxValue in every other case.
                            UndefinesAbs = DicComponent.GetCalcUndefines(XNorm < range.MinValue ? range.MinValue : range.MaxValue);
                            break;
                        case Calculation.UndefinesFHP.Aproximation:
                            UndefinesAbs = DicComponent.GetCalcUndefines(XNorm);
                            break;
                    }


                // Range checks for ConcentrationRange are separate from RjConcentrationRange, so a
                // value can get an uncertainty yet still be flagged ConcentrationAboveNorm.
                if (DicComponent.ConcentrationRange.ValueInRange(XNorm) == false)
                    NormalizeRemarks |= MINormalizeRemarks.ConcentrationAboveNorm;
            }

            // Computed for every component; a NaN UndefinesAbs gives a NaN relative value.
            UndefinesRel = 100.0 * UndefinesAbs / XNorm;
        }

        /// <summary>
        /// Заполнить атрибут конценрация задания
        /// </summary>
        public void FillPredefinedConcentration()
        {
            // With no points the loop does not run and the result stays NaN.
            var cPred = double.NaN;
            var first = true;
            // The predefined concentration is kept only when every point has the same non-zero,
            // non-NaN value. For example, 0.5, 0.5, 0.5 gives 0.5, while 0.5, 0.6 or any zero
            // gives NaN.
            foreach (var mi_Component in Points)
            {
                var c = mi_Component.BaseComponent.BaseComponent.ConcentrationPredefined;
                var name = mi_Component.BaseComponent.BaseComponent.Name;
                //Any component has NAN ConcentrationPredefined - Конценрация задания не будет
                if (Helper.IsZeroOrNanValue(c))
                {
                    cPred = double.NaN;
                    break;
                }

                //Each component has equeal ConcentrationPredefined - Concentration consistent
                if (first)
                {
                    cPred = c;
                    first = false;
                }
                else if (c != cPred)
                {
                    cPred = double.NaN;
                    break;
                }
            }
            ConcentrationPredefined = cPred;
        }

        public void CalcAccuracy()
        {
            DeltaX = double.NaN;
            // Below 0.01 no accuracy check is made, and the predefined concentration is cleared so
            // later readers see none.
            if (Xmid < 0.01)
            {
                AccuracyRemarks |= MIAccuracyRemarks.Less010;
                ConcentrationPredefined = double.NaN; // Конценрация задания не имеет силы
                return;
            }

            //Когда нет конценрации задания
            double xZad = ConcentrationPredefined;
            if (double.IsNaN(xZad)) return;

            // Without an uncertainty there is no tolerance to compare against, so only the
            // concentration range is checked and DeltaX stays NaN.
            if (Helper.IsZeroOrNanValue(UndefinesAbs))
            {
                if (DicComponent.IsTrueMIComponent && DicComponent.ConcentrationRange.ValueInRange(XNorm) == false)
                {
                    AccuracyRemarks |= MIAccuracyRemarks.ConcentrationAboveNorm;
                }

                return;
            }

            int digits;
            // Helper.Round12 returns the tolerance and the digit count used for it. The measured
            // concentration is rounded to that same count before the absolute difference is taken.
            var OT = Helper.Round12(UndefinesAbs, out digits);

            var X = Helper.Round(XNorm, digits);
            DeltaX = Helper.RoundMd(Math.Abs(X - xZad), 12);
            // The BadComponent comparison applies only to dictionary MI components; other
            // components get DeltaX but are flagged NotMIComponent.
            if (DicComponent.IsTrueMIComponent)
            {
                if (DeltaX > OT)
                {
                    AccuracyRemarks |= MIAccuracyRemarks.BadComponent;
                }
            }
            else
            {
                AccuracyRemarks |= MIAccuracyRemarks.NotMIComponent;
            }
        }

        public override string ToString()
        {
            return BaseElement != null ? BaseElement.ToString() : Name;
        }
    }
}
