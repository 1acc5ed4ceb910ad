/*
 * Drives each calculation plugin end to end, as a natural-gas host would. Main writes a
 * reference-data file, builds a project of three injections, then loads every plugin assembly,
 * creates each concrete IDynamicCalculation type and runs it in its own folder. Run assembles the
 * setup data: no protection key, a preset provider holding one preset that points at the reference
 * file, and batch options naming that preset. It then performs or replaces setup, starts the
 * calculation and prints which report files exist. The exit code is the number of calculation
 * types that threw.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Rennodex.IO.ProjectAccess;
using Rennodex.NaturalGas.Calculations;
using Rennodex.NaturalGas.IO;
using Rennodex.Stubs.ProtectionDevice;

namespace Rennodex.NaturalGas.Example
{
    /// <summary>
    /// Does the natural-gas host's part for each calculation plugin: a project with injections, a
    /// stored preset, the setup data of a batch run, setup, calculation and report.
    /// </summary>
    internal static class Program
    {
        // plugin assemblies whose setup is the dialog only: the host hands them the setup result
        // the dialog makes (the injections and the preset) instead
        private static readonly string[] dialogOnly =
        {
            "Calculation.R-FentaNix_5_9-2010",
        };

        // the plugin assemblies the host loads
        private static readonly string[] plugins =
        {
            "Rennodex.NaturalGas.Calculations.GOST31371P1_2",
            "Calculation.GOST_P_53367_2009",
            "Calculation.R-FentaNix_5_9-2010",
        };

        private static int Main(string[] args)
        {
            // The first argument chooses the output directory; without it a folder under the temp
            // path is used.
            string dir = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "naturalgas-example"));
            Directory.CreateDirectory(dir);
            string references = Path.Combine(dir, "references.igc");
            ReferenceData.Write(references);
            Console.WriteLine("Reference data: " + references);

            var project = new Project();
            DateTime t = new DateTime(2026, 1, 15, 10, 0, 0);
            project.Add("inj1", t, "Метан", 94.95, "Этан", 3.02, "Пропан", 0.81, "Азот", 1.02, "Диоксид углерода", 0.20);
            project.Add("inj2", t.AddMinutes(20), "Метан", 94.90, "Этан", 3.05, "Пропан", 0.83, "Азот", 1.01, "Диоксид углерода", 0.21);
            project.Add("inj3", t.AddMinutes(40), "Метан", 94.93, "Этан", 3.03, "Пропан", 0.82, "Азот", 1.02, "Диоксид углерода", 0.20);

            int failed = 0;
            foreach (string name in plugins)
            {
                // Only non-abstract types implementing IDynamicCalculation are run, and one
                // assembly may contribute several.
                foreach (Type type in Assembly.Load(name).GetTypes().Where(x => typeof(IDynamicCalculation).IsAssignableFrom(x) && !x.IsAbstract))
                {
                    var calculation = (IDynamicCalculation)Activator.CreateInstance(type);
                    try
                    {
                        // The folder is named after the type, so two types with the same name in
                        // different plugins share one folder.
                        string folder = Directory.CreateDirectory(Path.Combine(dir, type.Name)).FullName;
                        Run(calculation, project, references, Path.Combine(folder, "project.gdb"));
                    }
                    catch (Exception e)
                    {
                        // A thrown exception counts as a failure and the loop goes on; a
                        // calculation that returns false is only printed as not run and is not
                        // counted.
                        failed++;
                        Console.WriteLine("{0}: {1}", type.Name, e.Message);
                    }
                }
            }
            return failed;
        }

        private static void Run(IDynamicCalculation calculation, Project project, string references, string projectPath)
        {
            var sdta = new CalculationSetupData
            {
                ProtectionDevice = new NoProtectionKey(),
                ProgramVersion = typeof(Program).Assembly.GetName().Version,
                ProjectAccessManager = new ProjectAccessManager(project),
                PresetProvider = new Presets(),
            };
            // The options type is created through a constructor that takes the setup data.
            object preset = Activator.CreateInstance(calculation.Description.OptionsType, sdta);
            // Set by reflection so any options type works; a missing or read-only property is
            // skipped without error.
            SetProperty(preset, "PresetName", "Пример");
            SetProperty(preset, "ReferenceSetPath", references);
            ((Presets)sdta.PresetProvider).Add(preset);
            // PresetName must match the name set on the preset above, and inj1 with InjectionCount
            // 3 covers the three injections Main added.
            sdta.BatchOptions = new BatchOptions
            {
                PresetName = "Пример",
                ProjectPath = projectPath,
                InjectionIdentifier = "inj1",
                InjectionCount = 3,
            };

            Console.WriteLine("{0}: {1}", calculation.GetType().Name, calculation.Description.Name);
            bool setup;
            if (dialogOnly.Contains(calculation.GetType().Assembly.GetName().Name))
            {
                // For dialog-only plugins the project is connected and SetupResult is built here,
                // with every injection, the preset and both report paths, taking the place of the
                // dialog's result.
                sdta.ProjectAccessManager.Connect(projectPath);
                InjectionList injections = project.GetInjections();
                sdta.SetupResult = new CalculationData
                {
                    InjectionsFull = injections,
                    InjectionsUsed = new InjectionList(injections),
                    Options = preset,
                    ReportPathWeb = ReportPathBuilder.BuildPathWeb(sdta, null),
                    ReportPathXml = ReportPathBuilder.BuildPathXml(sdta, null),
                };
                setup = true;
            }
            else
                setup = calculation.SetupCalculation(sdta);
            // StartCalculation is called only after a successful setup.
            if (!setup || !calculation.StartCalculation(sdta))
            {
                Console.WriteLine("  not run");
                return;
            }
            foreach (string report in new[] { sdta.SetupResult.ReportPathWeb, sdta.SetupResult.ReportPathXml })
                Console.WriteLine("  {0}: {1}", File.Exists(report) ? "report" : "no report", report);
            // A missing web report together with an inactive key is printed as the calculation's
            // no-key path.
            if (!File.Exists(sdta.SetupResult.ReportPathWeb) && !sdta.ProtectionDevice.IsActive())
                Console.WriteLine("  no protection key: the calculation took its no-key path");
        }

        private static void SetProperty(object target, string name, object value)
        {
            PropertyInfo p = target.GetType().GetProperty(name);
            if (p != null && p.CanWrite) p.SetValue(target, value, null);
        }
    }
}
