/*
 * Holds the options for the GOST R 53367 check, layered on the calibration-check settings,
 * together with a small bit-flag container. The settings report a setup error when no injection is
 * used. The constructors either apply defaults (accuracy and trueness checks on, detection limit
 * off) or copy the flags from another settings object. SetClass keeps its flags as bits of one
 * uint. Subclasses set and clear those bits, and anyone can list them one power of two at a time.
 */
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;

namespace Rennodex.NaturalGas.Calculations.GOST_P_53367_2009
{
    using Rennodex.IO.ProjectAccess;
    using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;
    
    [System.Serializable]
	public class Gost_P53367_Settings : Gost_P53367_GradCheck_Settings
	{
        /// <summary>
        /// Returns null when there is nothing to object to and a message otherwise; only an empty
        /// InjectionsUsed list counts as an error here.
        /// </summary>
        public override string GetErrorDescription(CalculationSetupData csdata, CalculationDescription dcdesc)
        {
            CalculationData setupResult = csdata.SetupResult;

            // A missing setup result is not reported as an error; the check is simply skipped.
            if (ReferenceEquals(setupResult, null))
            {
                return null;
            }

            if (setupResult.InjectionsUsed.Count == 0)
            {
                return string.Format("Для выполнения расчета необходима как минимум одна хроматограмма, а лучше 3");
            }
            return null;

        }

        /// <summary>
        /// IsNeedCalcResolution is not assigned here, so it keeps the bool default false.
        /// </summary>
        public Gost_P53367_Settings(CalculationSetupData sdata) : base(sdata)
        {
            Pressure = DefPressure;
            Temperature = DefTemperature;

            IsNeedCalcAccuracy = true;
            IsNeedCalcTry = true;
            IsNeedCalcLimit = false;
        }

        /// <summary>
        /// Copies every flag declared in this class except IsNeedCheckPeak, which keeps its
        /// default.
        /// </summary>
        public Gost_P53367_Settings(Gost_P53367_Settings settings)
            : base(settings)
        {
            Pressure = settings.Pressure;
            Temperature = settings.Temperature;

            IsNeedCalcAccuracy = settings.IsNeedCalcAccuracy;
            IsNeedCalcTry = settings.IsNeedCalcTry;
            IsNeedCalcLimit = settings.IsNeedCalcLimit;
            IsNeedCalcResolution = settings.IsNeedCalcResolution;
            ZeroChrom = settings.ZeroChrom;
        }

        /// <summary>
        /// Only pressure and temperature come from the source; all four calculation flags are reset
        /// to the same defaults as the setup-data constructor, and ZeroChrom stays null.
        /// </summary>
        public Gost_P53367_Settings(Gost_P53367_GradCheck_Settings settings)
            : base(settings)
        {
            Pressure = settings.Pressure;
            Temperature = settings.Temperature;
            IsNeedCalcAccuracy = true;
            IsNeedCalcTry = true;
            IsNeedCalcLimit = false;
            IsNeedCalcResolution = false;
        }

        public bool IsNeedCalcAccuracy { get; set; }
        public bool IsNeedCalcTry { get; set; }
        public bool IsNeedCalcLimit { get; set; }
        public bool IsNeedCalcResolution { get; set; }
        public string ZeroChrom { get; set; }

        public bool IsNeedCheckPeak { get; set; }



        /// <summary>
        /// Вывод в строку параметров
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Reports only the averaging flag inherited from the base settings.
            return "Усреднять :" + (IsMidleResponce ? "Да" : "Нет");
        }
    }

    /// <summary>
    /// Stores a set of flags as OR-ed bits of a single uint, so adding a flag that is already
    /// present changes nothing.
    /// </summary>
    public class SetClass
    {
        /// <summary>
        /// Внутренний список ремарок
        /// </summary>
        private uint _state;

        /// <summary>
        /// Внутренний список ремарок
        /// </summary>
        protected uint State { get { return _state; } }

        /// <summary>
        /// Добавить ремарку
        /// </summary>
        /// <param name="value"></param>
        protected void Add(uint value)
        {
            _state |= value;
        }

        /// <summary>
        /// Удалить ремарку
        /// </summary>
        /// <param name="value"></param>
        protected void Sub(uint value)
        {
            // Clears only the bits set in value; bits that were not present stay cleared.
            _state &= ~value;
        }

        /// <summary>
        /// Очистить список ремарок
        /// </summary>
        public void Clear()
        {
            _state = 0;
        }

        /// <summary>
        /// Вывести список ремарок в виде листа целых чисел
        /// </summary>
        /// <returns></returns>
        protected System.Collections.Generic.List<uint> ToList(uint value)
        {
            System.Collections.Generic.List<uint> lst = new System.Collections.Generic.List<uint>();
            // Only bits 0 through 30 are examined, so a flag in bit 31 stays in the state but
            // never appears in the list.
            const int maxBits = 31;
            for (byte i = 0; i < maxBits; i++)
            {
                // Keeps bit i at its own weight, for example value 10 (binary 1010) yields the
                // list [2, 8].
                var temp = ((value >> i) & 1) << i;
                if (temp > 0)
                    lst.Add(temp);
            }
            return lst;
        }

        /// <summary>
        /// Вывести список ремарок в виде листа целых чисел
        /// </summary>
        /// <returns></returns>
        public System.Collections.Generic.List<uint> ToList()
        {
            return ToList(_state);
        }

    }
}
