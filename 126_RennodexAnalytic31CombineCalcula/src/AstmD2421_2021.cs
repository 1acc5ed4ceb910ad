/*
 * Builds the report section for the AstmD2421_2021 calculation. It picks input peaks from
 * chromatograms or a reference source, attaches reference data and gets the concentrations. Each
 * component is then converted between the molar, mass, gas-volume and liquid-volume bases and set
 * out in one table that ends with a sum row. GetReportSection drives this sequence and hands
 * concentration calculation, component extraction, normalization and summing to Gost34858_2022.
 * Static fields keep the calculation name, document name, peaks and messages, and each call
 * overwrites what the previous call left. Messages is reset at the start of GetReportSection,
 * filled by CheckInputConcs and RecalcConcs, and read by ReportComposition.
 */
using Rennodex.Analytic31.Combine.Base;
using Rennodex.Analytic31.Combine.Properties;
using Rennodex.ReportHelper;
using System;
using System.Collections.Generic;
using System.Linq;
using static Rennodex.Analytic31.Combine.Base.CombineBase;
using static Rennodex.Analytic31.DataProcess.DataProcessResultView;

namespace Rennodex.Analytic31.Combine.Calculations
{
    public class AstmD2421_2021
    {
        /// <summary>
        /// Used as the report section id and passed to the reference-data and component lookups;
        /// Version is written only into DefaultSettings.
        /// </summary>
        public const string Id = "AstmD2421_2021";
        public const int Version = 1;
        /// <summary>
        /// The setting key for the input source, written in DefaultSettings and read back in
        /// GetReportSection.
        /// </summary>
        private const string InputUnitsMol = "Gost34858InputData";
        /// <summary>
        /// Setting keys for the locked temperature and pressure parameters; this class only writes
        /// them, in DefaultSettings.
        /// </summary>
        private const string Temperature = "Gost31369MeasurementTemperature";
        private const string Pressure = "RGazprom59Pressure";
        /// <summary>
        /// Id of the composition subsection that ReportComposition builds.
        /// </summary>
        private const string IndCompConst = "IndComp";
        /// <summary>
        /// These static fields are overwritten at the start of every GetReportSection call and are
        /// read by the later steps of that call.
        /// </summary>
        private static string _calcName;
        private static string _document;
        private static List<PeakWrapper> _allPeaks;

        #region Messages
        private static class Messages
        {
            /// <summary>
            /// GetReportSection replaces this with a new list on each call, and CheckInputConcs
            /// appends to it and removes duplicates.
            /// </summary>
            public static List<string> InputDataError { get; set; }
            /// <summary>
            /// RefError is cleared at the start of GetReportSection and set by RecalcConcs when
            /// reference data is missing.
            /// </summary>
            public static string RefError { get; set; }
        }
        #endregion

        /// <summary>
        /// Настройки расчета по умолчанию
        /// </summary>
        /// <returns></returns>
        public static CalculationSettings DefaultSettings()
        {
            // The input source defaults to chromatograms and lists the other sources that
            // CheckInputConcs tells apart; the concentration type defaults to molar, in percent,
            // with the numeric format string F4.
            var settings = new CalculationSettings()
            {
                Id = Id,
                Version = Version,
                IsActive = true,
                IsEnabled = true,
                Parameters = new System.Collections.ObjectModel.ObservableCollection<Parameter>()
                {
                    new Parameter()
                    {
                        Name = "CommonReference",
                        IsLock = true,
                        Action = ActionId.SetReference,
                        Value = Resources.CommonEmbedded
                    },
                    new Parameter()
                    {
                        Name = InputUnitsMol,
                        Value = Resources.MenuChromatograms,
                        Values = new List<string>()
                        {
                            Resources.MenuChromatograms,
                            Resources.En27941DinEn,
                            Resources.En27941,
                            Resources.Iso6974_2000,
                            Resources.Gost10679_2019,
                            Resources.Gost31369_2008,
                            Resources.Gost31369_2021,
                            Resources.Gost31371_7_2020,
                            Resources.En27941Gost,
                            Resources.Gost33012_2014b,
                            Resources.Gost54484_2011,
                            Resources.Gost57975_1_2017,
                            Resources.En27941Dstu,
                            Resources.Mi131_2014_18560,
                            Resources.Mvi263_12,
                            Resources.RGazprom59_2010,
                            Resources.MI_313939_31_665_2023
                        },
                        Action = ActionId.ReferenceConc,
                        IsLock = true
                    },
                    new Parameter()
                    {
                        Name = "CommonConcType",
                        Value = Gost34858ConcType.Molar
                    },
                    new Parameter()
                    {
                        Name = "CommonConcUnit",
                        Value = ConcUnit.Percent,
                    },
                    new Parameter()
                    {
                        Name = "CommonRounding",
                        Value = "F4",
                        Action = ActionId.SetRounding,
                        IsLock = true
                    },
                    new Parameter()
                    {
                        Name = Temperature,
                        Value = "15,6°С (60°F)",
                        IsLock = true
                    },
                    new Parameter()
                    {
                        Name = Pressure,
                        Value = 101.325,
                        IsLock = true
                    },
                    new Parameter()
                    {
                        Name = "CommonNewPdfPage",
                        Value = true
                    }
                }
            };

            return settings;
        }

        public static ReportSection GetReportSection(CombineData data, CombineSettings settings, string calcName)
        {
            _calcName = calcName;
            _document = CombineHelper.GetName(_calcName);
            var reportSection = new ReportSection
            {
                Id = Id,
                Name = _document,
                IsNewPdfPage = CombineBase.IsNewPage(settings.Calculations, _calcName),
                SubSections = new List<ReportSubSection>(),
            };
            // Создаем пустой контейнер под ошибки
            Messages.InputDataError = new List<string>();
            // Must be reset here because RefError is static and RecalcConcs only sets it when data
            // are missing; without the reset a message from an earlier report would show again.
            Messages.RefError = null;
            // если нет выбранных хроматограмм - ничего не считается
            if (data.Package.Chromatogram.Number == 0)
                return reportSection.ReturnEmptySection(Resources.NotSelectedChromatograms);

            // Выбираем входные данные если в настройках указаны данные хроматографии, 
            // берем их напрямую, иначе - через справочник
            string inputData = GetValue<string>(settings.Calculations, _calcName, InputUnitsMol, "");
            // If the chosen source gives null or no peaks, the batch chromatogram peaks are used
            // instead, so the table is still built.
            _allPeaks = CombineHelper.GetInputData(data, inputData, out bool isFromChrom);
            if (_allPeaks == null || _allPeaks.Count < 1)
            {
                _allPeaks = DataPreparation.GetAllPeaks(data, settings, ChromFilter.Batch);
            }

            var addColumns = new string[]
            {
                    "MolarMass",
                    "Extras",
                    "Formula"
            };

            // Loads the MolarMass, Extras and Formula reference columns for the peaks; RecalcConcs
            // later reads MolarMass and RelDens from the components.
            CombineHelper.GetReferenceData(data, settings.Calculations, Id, _calcName, addColumns, _allPeaks, true);
            // список расчетных параметров
            var gost27941Settings = Gost34858_2022.GetSettings(settings, _calcName);


            // Если читаем хроматограммы - расчитываем концентрации
            if (gost27941Settings.InputData.Contains(Resources.MenuChromatograms))
            {
                // Concentrations are computed here only for chromatogram input; other sources
                // already carry them, and CheckInputConcs checks those instead.
                Gost34858_2022.CalcConcentrations(_allPeaks, gost27941Settings);
            }

            // создаем список пиков в составе которого есть концентрации
            var peakComponents = Gost34858_2022.GetComponents(_allPeaks, Id);
            // при чтении из других источников выполняем блок проверок
            if (!gost27941Settings.InputData.Contains(Resources.MenuChromatograms))
                CheckInputConcs(peakComponents, gost27941Settings);

            // Percent normalizes to 100, and every other unit normalizes to 1.
            int normValue = gost27941Settings.Units == ConcUnit.Percent ? 100 : 1;
            peakComponents = Gost34858_2022.Normalization(peakComponents, normValue);
            // The other bases are derived from values already normalized on the input basis;
            // products such as molar concentration × molar mass (50 × 16 = 800) are not on the
            // normalization scale, which is why a second Normalization follows.
            peakComponents = RecalcConcs(peakComponents, gost27941Settings);
            peakComponents = Gost34858_2022.Normalization(peakComponents, normValue);
            // Runs after the final normalization, so it works on normalized values.
            Gost34858_2022.SumProcess(peakComponents, gost27941Settings, normValue);
            // The sum row is appended last, so it becomes the final row of the table.
            peakComponents = AddSums(peakComponents);
            // отчет - расчетные данные
            reportSection.AddSubSection(CombineHelper.GetCalculationSettingsForReport(settings, _calcName));
            reportSection.SubSections.Add(ReportComposition(peakComponents, gost27941Settings));

            return reportSection;
        }

        /// <summary>
        /// Добавлет сумму к списку компонентов - потом понадобится
        /// </summary>
        /// <param name="peakComponents"></param>
        /// <returns></returns>
        public static List<Gost34858Component> AddSums(List<Gost34858Component> peakComponents)
        {
            // Changes and returns the same list; a NaN in any component makes the sum for that
            // column NaN.
            var sum = Gost34858_2022.CreateAdditionalComponent(Resources.CommonSum);
            foreach (var peak in peakComponents)
            {
                sum.MolarConc += peak.MolarConc;
                sum.MassConc += peak.MassConc;
                sum.LiqConc += peak.LiqConc;
                sum.GasConc += peak.GasConc;
            }
            peakComponents.Add(sum);
            return peakComponents;
        }
        /// <summary>
        /// Treats the basis chosen in settings.Conc as given and derives the other three from
        /// MolarMass, RelDens and L. For example, in molar mode MolarConc 10 with MolarMass 16
        /// gives MassConc 160, GasConc 10 and LiqConc 10·L. A Conc value outside the four listed
        /// keeps every column as it was.
        /// </summary>
        public static List<Gost34858Component> RecalcConcs(List<Gost34858Component> peakComponents, Gost34858SettingsGost settings)
        {
            var names = new List<string>();
            foreach (Gost34858Component component in peakComponents)
            {
                // L is computed for every component before the branch, so all modes share it; a
                // missing molar mass or density makes L NaN, and RelDens 0 makes it infinite.
                component.L = component.MolarMass / component.RelDens * 4.22526889336408e-05;

                // The non-short-circuit | evaluates both tests, and a component with either value
                // missing is named once.
                if (double.IsNaN(component.MolarMass) | double.IsNaN(component.RelDens))
                { names.Add(component.Name); }

                if (settings.Conc == Gost34858ConcType.Molar)
                {
                    component.MassConc = component.MolarConc * component.MolarMass;
                    // On the molar basis, GasConc is set equal to MolarConc.
                    component.GasConc = component.MolarConc;
                    component.LiqConc = component.MolarConc * component.L;
                }
                else if (settings.Conc == Gost34858ConcType.Mass)
                {
                    component.MolarConc = component.MassConc / component.MolarMass;
                    // In mass mode, MolarConc and GasConc get the same value.
                    component.GasConc = component.MassConc / component.MolarMass;
                    component.LiqConc = component.MassConc / component.RelDens;
                }
                else if (settings.Conc == Gost34858ConcType.Gas)
                {
                    component.MolarConc = component.GasConc;
                    component.MassConc = component.GasConc * component.MolarMass;
                    component.LiqConc = component.GasConc * component.L;
                }
                else if (settings.Conc == Gost34858ConcType.Liq)
                {
                    // The liquid basis divides by L to get the molar concentration.
                    component.MolarConc = component.LiqConc / component.L;
                    component.MassConc = component.LiqConc * component.RelDens;
                    component.GasConc = component.LiqConc / component.L;
                }
            }
            if (names.Count > 0)
            {
                // One message names every component that lacks reference data, joined with commas.
                Messages.RefError = string.Format(Resources.AstmD2421NoRefData, string.Join(", ", names));
            }

            return peakComponents;
        }

        /// <summary>
        /// Проверки 
        /// </summary>
        /// <param name="peakComponents"></param>
        /// <param name="settings"></param>
        public static void CheckInputConcs(List<Gost34858Component> peakComponents, Gost34858SettingsGost settings)
        {
            // Which columns must be present depends on the input source. The five sources listed
            // first need only molar, Gost10679_2019 needs molar, mass and liquid, the two
            // Gost31369 sources need molar, mass and gas, and any other source needs molar and
            // mass. A Conc type outside the allowed set adds AstmD2421BadInputData.
            var names = new List<string>();
            if (settings.InputData == Resources.Iso6974_2000 |
                settings.InputData == Resources.Gost31371_7_2020 |
                settings.InputData == Resources.Mvi263_12 |
                settings.InputData == Resources.RGazprom59_2010 |
                settings.InputData == Resources.MI_313939_31_665_2023
                )
            {
                foreach (Gost34858Component component in peakComponents)
                {
                    // A column name is added once for each component that lacks it, and the
                    // Distinct below collapses the repeats.
                    if (double.IsNaN(component.MolarConc))
                        names.Add(Resources.Gost34858RepColMol.ToLower());
                }
                if (settings.Conc != Gost34858ConcType.Molar)
                    Messages.InputDataError.Add(Resources.AstmD2421BadInputData);
            }
            else if (settings.InputData == Resources.Gost10679_2019)
            {
                foreach (Gost34858Component component in peakComponents)
                {
                    if (double.IsNaN(component.MolarConc))
                        names.Add(Resources.Gost34858RepColMol.ToLower());
                    if (double.IsNaN(component.MassConc))
                        names.Add(Resources.Gost34858RepColMass.ToLower());
                    if (double.IsNaN(component.LiqConc))
                        names.Add(Resources.Gost34858RepColVolLiq.ToLower());
                }
                if (settings.Conc != Gost34858ConcType.Molar & settings.Conc != Gost34858ConcType.Mass & settings.Conc != Gost34858ConcType.Liq)
                    Messages.InputDataError.Add(Resources.AstmD2421BadInputData);
            }
            else if (settings.InputData == Resources.Gost31369_2008 |
                settings.InputData == Resources.Gost31369_2021
                )
            {
                foreach (Gost34858Component component in peakComponents)
                {
                    if (double.IsNaN(component.MolarConc))
                        names.Add(Resources.Gost34858RepColMol.ToLower());
                    if (double.IsNaN(component.MassConc))
                        names.Add(Resources.Gost34858RepColMass.ToLower());
                    if (double.IsNaN(component.GasConc))
                        names.Add(Resources.Gost34858RepColVolGas.ToLower());
                }
                if (settings.Conc != Gost34858ConcType.Molar & settings.Conc != Gost34858ConcType.Mass & settings.Conc != Gost34858ConcType.Gas)
                    Messages.InputDataError.Add(Resources.AstmD2421BadInputData);
            }
            else
            {
                foreach (Gost34858Component component in peakComponents)
                {
                    if (double.IsNaN(component.MolarConc))
                        names.Add(Resources.Gost34858RepColMol.ToLower());
                    if (double.IsNaN(component.MassConc))
                        names.Add(Resources.Gost34858RepColMass.ToLower());
                }
                if (settings.Conc != Gost34858ConcType.Molar & settings.Conc != Gost34858ConcType.Mass)
                    Messages.InputDataError.Add(Resources.AstmD2421BadInputData);
            }

            // Duplicates are removed before the missing-columns message is appended, so that
            // message always comes last.
            Messages.InputDataError = Messages.InputDataError.Distinct().ToList();
            names = names.Distinct().ToList();
            if (names.Count > 0)
            {
                // Each missing column name appears once, in lower case; with molar missing for two
                // components and mass for one, the message lists the two column names.
                Messages.InputDataError.Add(string.Format(Resources.AstmD2421NoInputData, string.Join(", ", names)));
            }
        }

        /// <summary>
        /// Оформляем отчет
        /// </summary>
        /// <param name="peakComponents"></param>
        /// <param name="settings"></param>
        /// <returns></returns>
        static ReportSubSection ReportComposition(List<Gost34858Component> peakComponents, Gost34858SettingsGost settings)
        {
            List<string> simpleHeaders;
            // PartOfOne selects the unit headers and every other unit selects the percent headers;
            // the columns run component, mass, molar, gas, liquid.
            if (settings.Units == ConcUnit.PartOfOne)
            {
                simpleHeaders = new List<string>() { Resources.CommonComponent, Resources.AstmD2421UnitMass, Resources.AstmD2421UnitMolar, Resources.AstmD2421UnitGas, Resources.AstmD2421UnitLiq };
            }
            else
            {
                simpleHeaders = new List<string>() { Resources.CommonComponent, Resources.AstmD2421PercMass, Resources.AstmD2421PercMolar, Resources.AstmD2421PercGas, Resources.AstmD2421PercLiq };
            }

            var peaksSection = new ReportSubSection
            {
                Id = IndCompConst,
                Name = Resources.CommonNormalizedComposition,
                Style = TableStyle.Numerable,
                IsNumerableMessages = false,
                SimpleHeaders = simpleHeaders,
                Table = new ReportTable()
            };
            CellStyle cellStyle1 = CellStyle.Text, cellStyle2 = CellStyle.Number;
            foreach (var peak in peakComponents)
            {
                if (peak.IsGroup)
                {
                    cellStyle1 = CellStyle.GroupPeak;
                    cellStyle2 = CellStyle.GroupPeak;
                }
                // The cells follow the same order as the headers: name, mass, molar, gas, liquid.
                var row = new Cells(new Cell(peak.Name, cellStyle1, "R"), new Cell(peak.MassConc, cellStyle2, settings.Round),
                    new Cell(peak.MolarConc, cellStyle2, settings.Round), new Cell(peak.GasConc, cellStyle2, settings.Round),
                    new Cell(peak.LiqConc, cellStyle2, settings.Round));
                peaksSection.Table.Add(row);
            }

            // Input-data messages are added before the reference-data message, so they come first
            // under the table.
            if (Messages.InputDataError != null && Messages.InputDataError.Count > 0)
            {
                foreach (var msg in Messages.InputDataError)
                {
                    peaksSection.Messages.AddCell(msg, "R");
                }
            }
            if (Messages.RefError != null)
            {
                peaksSection.Messages.AddCell(Messages.RefError, "R");
            }

            return peaksSection;
        }
    }
}
