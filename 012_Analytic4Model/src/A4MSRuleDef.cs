namespace Analytic4.Model
{
    /// <summary>
    /// Представление масс-детектора
    /// </summary>
    public class A4MSRulesDefinition
    {
        /// <summary>
        /// Массив правил идентификации компонентов
        /// </summary>
        public A4MSClassicRuleDef[] classicRules
        {
            get;
            set;
        }

        public A4MSIgnoreSegmentRuleDef[] ignoreSegments
        {
            get; set;
        }

        /// <summary>
        /// Массив правил идентификации компонентов по контрольным рядам (КРИ)
        /// </summary>
        public A4MSChinaRuleDef[] chinaRules
        {
            get;
            set;
        }
    }

    public class A4MSRangeOperations
    {
    }

    /// <summary>
    /// Правило для идентификации компонента
    /// </summary>
    public class A4MSClassicRuleDef
    {
        /// <summary>
        /// Основные диапазоны m/z
        /// </summary>
        public A4MSRange[] mainRanges
        {
            get;
            set;
        }


        /// <summary>
        /// Вспомогательные диапазоны m/z
        /// </summary>
        public A4MSRange[] additionRanges
        {
            get;
            set;
        }


        /// <summary>
        /// Операция выполняемая над массивами ионов среза, задаваемых в элементах установки (range.mass). 0 - none, 1 - sum, 2 - multi
        /// </summary>
        public int rangeOperation
        {
            // Kept as a plain int rather than an enum, so any other value passes through
            // unchecked.
            get;
            set;
        }
    }

    /// <summary>
    /// Reuses the main and additional ranges and the range operation of a classic rule, and ties
    /// them to one scan number.
    /// </summary>
    public class A4MSIgnoreSegmentRuleDef : A4MSClassicRuleDef
    {
        public int scanNumber
        {
            get;
            set;
        }
    }


    /// <summary>
    /// Представление диапазона масс
    /// </summary>
    public class A4MSRange
    {
        /// <summary>
        /// Начало отрезка спектра, заданного диапазоном {start–end}, m/z
        /// </summary>
        public double? start
        {
            // Both bounds are nullable, so a range may also be given only by its single mass
            // value.
            get;
            set;
        }

        /// <summary>
        /// Конец отрезка спектра, заданного диапазоном {start–end}, m/z
        /// </summary>
        public double? end
        {
            get;
            set;
        }

        /// <summary>
        /// m/z
        /// </summary>
        public double? mass
        {
            get;
            set;
        }


    }

    /// <summary>
    /// Couples one component description with the scan ids it is matched against.
    /// </summary>
    public class A4MSChinaRuleDef
    {
        public A4MSChinaComponent component
        {
            get;
            set;
        }

        /// <summary>
        /// Scan ids are unsigned, unlike the signed int scan numbers used by the ignore-segment
        /// rules.
        /// </summary>
        public uint[] scanIds
        {
            get;
            set;
        }
    }

    public class A4MSChinaComponent
    {
        public string name
        {
            get;
            set;
        }

        public double? retentionTime
        {
            get;
            set;
        }

        public double? windowWidth
        {
            get;
            set;
        }

        public double? mass
        {
            get;
            set;
        }

        /// <summary>
        /// Support masses are held separately from the main mass; an empty or null array means no
        /// support ions.
        /// </summary>
        public double[] supportMass
        {
            get;
            set;
        }

    }
}
