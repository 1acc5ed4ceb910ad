using System;
using System.Collections.Generic;
using Rennodex.IO.ProjectAccess;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;

namespace Rennodex.NaturalGas.Calculations.GOST31371P1_2
{
    /// <summary>
    /// Перевод информации из-входных данных (RennodexProject.Database.Injection и RennodexProject.Database.Injection.Component)
    /// в аналитические объекты для ISO 6974
    /// </summary>
    public static class AnalyseConverter12
    {
        public static InjectionInfo ToInfo(Injection injection)
        {
            // A null injection yields null info rather than throwing.
            return injection != null ? new InjectionInfo(
                injection.Identifier, injection.InjectionTime, injection.ProbeNumber,
                injection.AnalysisNumber, injection.Analyst, injection.Sample, injection.SamplingPlace,
                injection.SamplingTime, injection.Volume, injection.IsCalibration, injection.CalGroup) : null;
        }

        public static AnalyseComponent12 ToComponent(Injection.Component cmp)
        {
            return new AnalyseComponent12(cmp.Name, cmp.Group, cmp.Concentration,
                cmp.ConcentrationPredefined, cmp.ConcentrationMinimum, cmp.ConcentrationMaximum,
                cmp.Function, cmp.FunctionFactors, cmp.Graduation, cmp.Uncertainty, cmp.Response,
                cmp.Detection);
        }

        /// <summary>
        /// Трансформация строки <paramref name="injection"/> проекта в хроматограмму ISO 6974.
        /// Трансформация включает в себя получение свойств хроматограммы, компонентов хроматограммы,
        /// а так же устанавливает связывает хроматограмму со стандартной смесью (по этому хроматограммы ISO в пределах проекта
        /// должны быть уже загружены в базу).
        /// </summary>
        public static Analyse12 ToAnalyse12(Injection injection)
        {
            #region Преобразование компонентов

            Injection.ComponentList iComps = injection.Components;

            // aComps stays index-aligned with iComps, so a standard's position in the source list
            // maps to its converted component.
            List<AnalyseComponent12> aComps = iComps.ConvertAll<AnalyseComponent12>(c => ToComponent(c));

            for (int i = 0; i < iComps.Count; i++)
            {
                Injection.Component iComp = iComps[i];
                if (iComp.Standart != null)
                {
                    // The standard is looked up only among this injection's own components; if it
                    // is not there, IndexOf gives -1 and the indexer throws.
                    int j = iComps.IndexOf(iComp.Standart);
                    aComps[i].ComponentStandart = aComps[j];
                }
            }

            #endregion

            return new Analyse12(ToInfo(injection), aComps);
        }

        public static AnalyseList12 ToAnalyseList12(List<Injection> injections)
        {
            return new AnalyseList12(injections.ConvertAll((i) => ToAnalyse12(i)));
        }
    }
}
