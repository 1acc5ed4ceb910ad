/*
 * Checks whether calibration is acceptable for each chromatographic component and sorts components
 * into those with calibration points and those without. Calc picks the mode: with one used
 * injection, CalcSingle takes calibration chromatograms from the full injection list; with any
 * other count, CalcMultiple treats each used injection as a calibration point and merges
 * components by name. Both modes end in FinishCalc, which runs each component's own Calc and folds
 * the results into the summary flags. The lists are created once in Init and never cleared, so
 * each run adds to what earlier runs left.
 */
#region Using Directives

using System;
using System.Collections.Generic;

using Rennodex.IO;
using Rennodex.IO.ProjectAccess;
using Rennodex.NaturalGas;
using Rennodex.NaturalGas.Calculations;
using Rennodex.NaturalGas.IO.Reporting;
using Rennodex.NaturalGas.Plugins.Base;

#endregion

namespace MI_01.Calc.GradCheck
{
    public class MI_GradCheck
    {
        /// <summary>
        /// Выполняется ли расчёт по одному градуировочному файлу
        /// </summary>
        public bool IsSingleChrom
        { get; private set; }

        /// <summary>
        /// Градуировка в норме?
        /// </summary>
        public bool IsGradOk
        { get; private set; }


        public MI_GradCheck_Settings Settings
        { get; private set; }

        protected CalculationData Data
        { get; private set; }

        /// <summary>
        /// Градуировочные файлы, используемые для расчёта
        /// </summary>
        public InjectionList GradChroms
        { get; private set; }

        /// <summary>
        /// Компоненты, для которых есть градуировка
        /// </summary>
        public List<MI_GradCheck_Component> Components
        { get; private set; }

        /// <summary>
        /// Компоненты, для которых нет градуировки
        /// </summary>
        public List<Injection.Component> GradEmptyComponents
        { get; private set; }

        /// <summary>
        /// Присутствуют замечания СО
        /// </summary>
        public bool HaveRemarksStandartSamples
        { get; private set; }

        /// <summary>
        /// Присутствуют замечания градуировки
        /// </summary>
        public bool HaveGradCheckRemark
        { get; private set; }

        /// <summary>
        /// Присутствуют замечания по коеффиуиентам
        /// </summary>
        public bool HaveKoeffRemark
        { get; private set; }


        /// <summary>
        /// Settings becomes null when the setup options are of another type, because the cast uses
        /// as.
        /// </summary>
        public MI_GradCheck(CalculationSetupData data)
        {
            Data     = data.SetupResult;
            Settings = data.SetupResult.Options as MI_GradCheck_Settings;

            Init();
        }

        /// <summary>
        /// Leaves Data and Settings null, so after this constructor only CalcSingle, which takes
        /// its inputs as arguments, can run.
        /// </summary>
        public MI_GradCheck()
        {
            Init();
        }

        private void Init()
        {
            Components         = new List<MI_GradCheck_Component>();
            GradEmptyComponents = new List<Injection.Component>();
        }

        public void Calc()
        {
            // Exactly one used injection selects single mode with grouping off; zero or several
            // injections go to CalcMultiple.
            if (Data.InjectionsUsed.Count == 1)
            {
                CalcSingle(Data.InjectionsUsed.First(), Data.InjectionsFull, false);
            }
            else
            {
                CalcMultiple();
            }
        }

        //
        // Для проверки градуировки используется одна хроматограмма.
        // Остальные хроматограммы - градуировочные.
        //
        public bool In24HoursGrad
        { get; private set; }

        /// <summary>
        /// For each component of injection, the calibration points found in GradChroms decide
        /// whether it goes into Components or GradEmptyComponents.
        /// </summary>
        public void CalcSingle(Injection injection, InjectionList injectionFull, bool groupComponents)
        {
            GradChroms = BaseFunction.GetGradChroms(injection, injectionFull);
            Check24Hours();

            // Grouping covers injection and every calibration chromatogram with a different
            // Identifier, so an injection that is itself in GradChroms is grouped only once.
            if (groupComponents)
            {
                 injection.GroupComponents();
                foreach (Injection inj in GradChroms)
                {
                    if (injection.Identifier != inj.Identifier)
                    {
                        inj.GroupComponents();
                    }
                }
            }


            IsSingleChrom = true;
            foreach (Injection.Component comp in injection.Components)
            {
                var gradPoints = BaseFunction.GetGradPoints(comp, GradChroms);
                if (gradPoints.Count > 0)
                {
                    Components.Add(new MI_GradCheck_Component(comp, gradPoints));
                }
                else
                {
                    GradEmptyComponents.Add(comp);
                }
            }
            FinishCalc();
            
            // Restoring after FinishCalc means component results are computed on grouped data,
            // while the injections return to their default components.
            if (groupComponents)
            {
                injection.RestoreDefaultComponents();
                foreach (Injection inj in GradChroms)
                {
                    inj.RestoreDefaultComponents();
                }
            }
        }

        /// <summary>
        /// Sets In24HoursGrad from the span returned by GetMinMaxDeltaTime: 23.5 h gives true and
        /// 25 h gives false. A zero span equals default(TimeSpan), so the flag then keeps its
        /// previous value, which is false on a new object.
        /// </summary>
        private void Check24Hours()
        {
            TimeSpan dt24 = BaseFunction.GetMinMaxDeltaTime(GradChroms);
            if (dt24 != default(TimeSpan))
            {
                In24HoursGrad = dt24.TotalHours <= 24;
            }
        }

        //
        //  Для проверки используются все хроматограммы. Каждая из них
        //  является графуиорвочной точкой
        //
        public void CalcMultiple()
        {
            GradChroms = Data.InjectionsUsed;
            Check24Hours();
            IsSingleChrom = false;

            foreach (Injection inj in GradChroms)
            {
                foreach (Injection.Component comp in inj.Components)
                {
                    // Stays true when no entry with this name exists yet; the first occurrence of
                    // a name creates the entry, and later ones are appended to its GradPoints.
                    // Methane in three injections yields one entry whose BaseComponent comes from
                    // the first injection.
                    bool isFound = true;
                    foreach (MI_GradCheck_Component compor in Components)
                    {
                        if (compor.BaseComponent.Name == comp.Name)
                        {
                            compor.GradPoints.Add(comp);
                            isFound = false;
                            break;
                        }
                    }

                    if (isFound)
                    {
                        Components.Add(new MI_GradCheck_Component(comp, true));
                    }

                }
            }

            // Empty entries are collected first and removed afterwards, because removing from a
            // List while a foreach enumerates it throws InvalidOperationException.
            var removeList = new List<MI_GradCheck_Component>();
            foreach (MI_GradCheck_Component comp2 in Components)
            {
                comp2.RemoveEmptyGradPoints();
                if (comp2.GradPoints.Count <= 0)
                {
                    removeList.Add(comp2);
                }
            }

            foreach (var comp in removeList)
            {
                Components.Remove(comp);
                // The BaseComponent listed here comes from the first injection that had that name.
                GradEmptyComponents.Add(comp.BaseComponent);
            }


            FinishCalc();
        }

        /// <summary>
        /// Flags start from neutral values: remarks false and IsGradOk true, so an empty Components
        /// list reports acceptable calibration with no remarks.
        /// </summary>
        protected void FinishCalc()
        {
            var isNameSort = false;
            HaveRemarksStandartSamples = false;
            HaveGradCheckRemark        = false;
            HaveKoeffRemark            = false;
            IsGradOk = true;

            foreach (MI_GradCheck_Component comp in Components)
            {
                comp.Calc();
                HaveRemarksStandartSamples |= comp.HaveStandartSamplesRemark;
                HaveGradCheckRemark        |= comp.HaveGradCheckRemark;
                HaveKoeffRemark |= comp.HaveKoeffRemark;
                IsGradOk                   &= comp.IsGradOk;
                // One component with a non-NaN Double0 is enough to trigger the sort below.
                if (!isNameSort && !double.IsNaN(comp.BaseComponent.Double0))
                {
                    isNameSort = true;
                }

            }

            //  сортируем по абсолютному времени удержания
            if (isNameSort)
            {
                // double.CompareTo orders NaN before every number, so components without a Double0
                // value come first; List.Sort is not stable, so equal keys may change order.
                Components.Sort(
                    (a, b) =>
                        (a.BaseComponent.Double0).CompareTo(
                            (b.BaseComponent.Double0)));
            }
        }
    }
}
