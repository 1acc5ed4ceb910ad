/*
 * Holds the components of a calibration mixture and can fold grouped components into one entry per
 * group, summing concentrations and combining passport uncertainties. Loading and saving are
 * handed to CalibrationMixtureIO, with cmx as the file extension.
 */
using System;
using System.Collections.Generic;

namespace Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7
{
    public sealed class Calibration
    {
        public CalibrationComponentList Components { get; private set; }

        public Calibration()
        {
            Components = new CalibrationComponentList();
        }

        public void MergeComponentGroups()
        {
            // суммирование в группы
            var dictionary = new Dictionary<string, List<CalibrationComponent>>();
            // Members are collected first because removing them from Components while this loop
            // enumerates it would throw InvalidOperationException.
            foreach (var r in Components)
            {
                if (string.Empty != r.Group)
                {
                    List<CalibrationComponent> list;
                    if (!dictionary.TryGetValue(r.Group, out list))
                        dictionary.Add(r.Group, list = new List<CalibrationComponent>());
                    list.Add(r);
                }
            }

            foreach (var kvp in dictionary)
            {
                double conc = 0;
                double sqrUnc = 0;
                foreach (var comp in kvp.Value)
                {
                    conc += comp.Concentration;
                    // Uncertainties combine as a root sum of squares. For example, members with
                    // 0.03 and 0.04 give Math.Sqrt(0.0009 + 0.0016) = 0.05, and concentrations 1.0
                    // and 2.0 give 3.0.
                    sqrUnc += comp.PassportUncertainty * comp.PassportUncertainty;
                    Components.Remove(comp);
                }
                // This check runs after the members are removed, so it only fires for a component
                // outside the group whose name equals the group name.
                if(Components.Find(kvp.Key, null, false) != null)
                {
                    throw new Exception($"При суммировании в группы компонентов ПГС, " +
                        $"обнаружен компонент с именем совпадающим с названием группы: {kvp.Key}.");
                }
                // The merged entry has an empty group, so a later call skips it. The four-argument
                // constructor leaves its digit counts at -1.
                var res = new CalibrationComponent(kvp.Key, string.Empty, conc, Math.Sqrt(sqrUnc));
                Components.Add(res);
            }
        }

        public static string FileExtension { get { return "cmx"; } }

        public static Calibration Load(string path)
        {
            return CalibrationMixtureIO.Deserialize(path);
        }

        public static void Save(Calibration mixture, string path)
        {
            CalibrationMixtureIO.Serialize(mixture, path);
        }
    }
}
