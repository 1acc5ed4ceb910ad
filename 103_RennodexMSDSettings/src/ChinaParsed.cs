/*
 * Loads entries from a UTF-8 text file, one per line, each made of tab-separated name, retention
 * time, window width and two semicolon-separated number lists. GetFromFile hands every line to
 * Parse, which fills fields by position through the shared ConvertToDouble delegate and then calls
 * Check to settle the two arrays.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Rennodex.MSD.Settings {
    public class ChinaParsed {
        /// <summary>
        /// Must be assigned before parsing, because every numeric field goes through it; if it is
        /// unset, the exception drops each line that has a second field.
        /// </summary>
        public static Func<string, double> ConvertToDouble;
        public string Name { get; set; }
        public double RetentionTime { get; set; }
        public double WindowWidth { get; set; }
        public double[] Quan { get; private set; }
        public double[] Mass { get; private set; }

        /// <summary>
        /// Lines that Parse returns null for are left out; an exception while opening or reading
        /// ends the loop and returns the entries gathered so far.
        /// </summary>
        public static List<ChinaParsed> GetFromFile(string fileName) {
            List<ChinaParsed> result = new List<ChinaParsed>();
            try {
                using (StreamReader sr = new StreamReader(fileName, Encoding.UTF8)) {
                    string value;
                    while ((value = sr.ReadLine()) != null) {
                        ChinaParsed pc = Parse(value);
                        if (!ReferenceEquals(pc, null)) {
                            result.Add(pc);
                        }
                    }
                }
            } catch(Exception e) {

            }
            return result;
        }

        /// <summary>
        /// Turns missing arrays into empty ones; when only the fourth field held values, they move
        /// to Mass and Quan keeps just the first, so "50;60" gives Mass [50, 60] and Quan [50].
        /// </summary>
        void Check() {
            if (ReferenceEquals(Quan, null)) Quan = new double[0];
            if (ReferenceEquals(Mass, null)) Mass = new double[0];
            if (!Mass.Any() && Quan.Any()) {
                Mass = Quan;
                Quan = new double[] { Quan[0] };
            }
        }

        /// <summary>
        /// Fields after the fifth are ignored and missing ones keep their defaults; an empty line
        /// or any exception during conversion yields null.
        /// </summary>
        static ChinaParsed Parse(string value) {
            if (string.IsNullOrEmpty(value)) return null;
            ChinaParsed result = new ChinaParsed();
            try {
                value = TSimConverter.ReplaceEx(TSimConverter.ReplaceEx(value, "\t\t", "\t"), "  ", " ");
                string[] array = value.Split('\t').ToArray();
                for(int i = 0; i < array.Length; i ++) {
                    string item = array[i];
                    switch (i) {
                        case 0:
                            result.Name = item;
                            break;
                        case 1:
                            result.RetentionTime = ToDouble(item);
                            break;
                        case 2:
                            result.WindowWidth = ToDouble(item);
                            break;
                        case 3:
                            result.Quan = ToDoubleArray(item);
                            break;
                        case 4:
                            result.Mass = ToDoubleArray(item);
                            break;
                    }
                }
                result.Check();
            } catch(Exception e) {
                return null;
            }
            return result;
        }

        /// <summary>
        /// Empty pieces and values the converter maps to NaN are skipped, so "50;;60;" gives [50,
        /// 60].
        /// </summary>
        private static double[] ToDoubleArray(string value) {
            string[] arr = value.Split(';');
            List<double> res = new List<double>();
            foreach(string str in arr) {
                if (string.IsNullOrEmpty(str)) continue;
                double item = ToDouble(str);
                if (double.IsNaN(item)) continue;
                res.Add(item);
            }
            return res.ToArray();
        }

        private static double ToDouble(string value) {
            return ConvertToDouble(value);
        }
    }
}
