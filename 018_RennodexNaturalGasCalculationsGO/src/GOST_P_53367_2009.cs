/*
 * Holds the process-wide component dictionary for this calculation. The static constructor fills
 * it with ten components: hydrogen sulfide, eight mercaptans and carbonyl sulfide. Every entry
 * gets the same main range and sub-ranges. The entries differ only in formula coefficients, molar
 * mass and the mercaptan flag. Update then merges in elements loaded from a reference-set file.
 */
using System;
using Rennodex.NaturalGas.Plugins.Base;
using Rennodex.NaturalGas.Plugins.Utils;

namespace Rennodex.NaturalGas.Calculations.GOST_P_53367_2009
{
    public static class GOST_P_53367_2009
    {
        #region Constants

        public const string DllName = "Calculation.GOST_P_53367_2009.dll";

        /// <summary>
        /// Molar mass of sulfur.
        /// </summary>
        public const double S_MolarMass = 32.07;
        #endregion Constants

        #region Fields
        /// <summary>
        /// Created lazily on first access. The static constructor touches this property through
        /// Clear, so it already exists before any entry is added.
        /// </summary>
        public static GOST_P53367Dictionary Dictionary
        {
            get
            {
                return _dictionary ?? (_dictionary = new GOST_P53367Dictionary());
            }
        }

        static GOST_P53367Dictionary _dictionary;

        #endregion Fields

        #region Methods

        /// <summary>
        /// Builds a component and registers it, then returns it so the caller can set coefficients
        /// and molar mass in a chain.
        /// </summary>
        static GOST_P53367Component AddToDictionary(String componentName, params String[] synonyms)
        {
            var element = new GOST_P53367Component(componentName);
            element.AddSynonyms(synonyms);
            // Main range bounds 1 and 50, plus two sub-ranges with limits 10 and 7. For example,
            // with coefficients 25 and 0.1 a concentration of 20 gives 25 - 0.1*20 = 23.
            element.ConcentracionRange.SetRange(1, 50);
            element.AddToUndefinedRanges(10, 5, 20);
            element.AddToUndefinedRanges(7, 20, 50);
            // Uses the backing field directly, so it depends on Dictionary having been read first,
            // as InitDictionary does.
            _dictionary.AddElement(element, false);
            return element;
        }

        private static void InitDictionary()
        {
           // Reading Dictionary here creates the backing field that AddToDictionary writes to.
           Dictionary.Clear();
            // Only this entry and carbonyl sulfide clear the mercaptan flag. SetIsMerkaptan must
            // come last in the chain because it returns void.
            AddToDictionary(@"Сероводород", @"Н2S").
                SetUndefinesFormulaCoeff(30, 0.2).
                SetMolarMass(34.08).
                SetIsMerkaptan(false);
            AddToDictionary(@"Метилмеркаптан", @"СН3SH").
                SetUndefinesFormulaCoeff(25, 0.1).
                SetMolarMass(48.11);
            AddToDictionary(@"Этилмеркаптан", @"С2Н5SН").
                SetUndefinesFormulaCoeff(25, 0.1).
                SetMolarMass(62.14);
            AddToDictionary(@"Пропилмеркаптан", @"С3Н7SН").
                SetUndefinesFormulaCoeff(25, 0.1).
                SetMolarMass(76.16);
            // Shares the synonym С3Н7SН with propyl mercaptan, so that synonym alone does not
            // single out one entry. The four butyl entries below share С4Н9SH in the same way.
            AddToDictionary(@"Изопропилмеркаптан", @"С3Н7SН").
                SetUndefinesFormulaCoeff(25, 0.1).
                SetMolarMass(76.16);
            AddToDictionary(@"Втор-бутилмеркаптан", @"С4Н9SH").
                SetUndefinesFormulaCoeff(25, 0.1).
                SetMolarMass(90.19);
            AddToDictionary(@"Трет-бутилмеркаптан", @"С4Н9SH").
                SetUndefinesFormulaCoeff(25, 0.1).
                SetMolarMass(90.19);
            AddToDictionary(@"Изобутилмеркаптан", @"С4Н9SH").
                SetUndefinesFormulaCoeff(25, 0.1).
                SetMolarMass(90.19);
            AddToDictionary(@"Бутилмеркаптан", @"С4Н9SH").
                SetUndefinesFormulaCoeff(25, 0.1).
                SetMolarMass(90.19);
            AddToDictionary(@"Карбонилсульфид", @"COS").
                SetUndefinesFormulaCoeff(25, 0.1).
                SetMolarMass(60.07).
                SetIsMerkaptan(false);
        }

        /// <summary>
        /// Loads the file into a separate dictionary, then passes each loaded element to Update on
        /// the shared dictionary, in that dictionary's enumeration order.
        /// </summary>
        public static void Update(string referenceSetPath)
        {
            var gasDictionary = new ComponentDictionary();
            gasDictionary.Load(referenceSetPath);
            foreach (IComponentElement gost in gasDictionary.Values)
                Dictionary.Update(gost);
        }

        #endregion Methods

        #region Constructor

        /// <summary>
        /// Runs before the first access to any static member other than the constants, so the
        /// built-in entries are in place before Dictionary or Update is used.
        /// </summary>
        static GOST_P_53367_2009()
        {
            InitDictionary();
        }

        #endregion Constructor
    }
}
