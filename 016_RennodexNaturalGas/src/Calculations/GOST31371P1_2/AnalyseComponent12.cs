using System;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;

namespace Rennodex.NaturalGas.Calculations.GOST31371P1_2
{
    /// <summary>
    /// Компонент хроматограммы.
    /// </summary>
    public sealed class AnalyseComponent12 : BasicComponent
    {
        /// <summary>
        /// Заранее заданная концентрация детектируемого компонента.
        /// </summary>
        public double ConcentrationPredefined { get; set; }

        /// <summary>
        /// Минимально возможная концентрация компонента.
        /// </summary>
        public double ConcentrationMinimum { get; set; }

        /// <summary>
        /// Максимально возможная концентрация компонента.
        /// </summary>
        public double ConcentrationMaximum { get; set; }

        /// <summary>
        /// Функция, которой описывается градуировки для определения количественного состава.
        /// </summary>
        public int Function { get; set; }

        /// <summary>
        /// Коэффициенты аппроксимирующей функции (1, кi, кi2, ki3, кi4, кi5).
        /// Используются для одного конкретного компонента - его градуировки.
        /// </summary>
        public double[] FunctionFactors { get; set; }

        /// <summary>
        /// Градуировка для компонента, используемая для нахождения заранее заданной концентрации.
        /// </summary>
        public string[] GradSources { get; set; }

        /// <summary>
        /// Ссылка на стандартную смесь.
        /// </summary>
        public AnalyseComponent12 ComponentStandart { get; set; }

        /// <summary>
        /// Неопределенность (относительная стандартная неопределенность %).
        /// </summary>
        public double Uncertainty { get; set; }

        /// <summary>
        /// Величина отклика.
        /// </summary>
        public double Response { get; set; }

        /// <summary>
        /// Метод идентификации компонента.
        /// </summary>
        public IdentityMethod Identity { get; set; }

        /// <summary>
        /// Хроматограмма, в которой содержится компонент.
        /// </summary>
        public Analyse12 Analyse { get; set; }

        /// <summary>
        /// FunctionFactors and GradSources are stored as given, not copied, so clones share these
        /// arrays.
        /// </summary>
        public AnalyseComponent12(string name, string group, double concentration,
            double concentrationPredefined, double concentrationMinimum, double concentrationMaximum,
            int function, double[] functionFactors, string[] gradSources,
            double uncertainty, double response, IdentityMethod identity)
            : base(name, group, concentration)
        {
            ConcentrationPredefined = concentrationPredefined;
            ConcentrationMinimum = concentrationMinimum;
            ConcentrationMaximum = concentrationMaximum;
            Function = function;
            FunctionFactors = functionFactors;
            GradSources = gradSources;
            Uncertainty = uncertainty;
            Response = response;
            Identity = identity;
        }

        /// <summary>
        /// Arrays and ComponentStandart are shared with the source; Analyse is not copied and is
        /// set again when the clone is added to a list.
        /// </summary>
        public AnalyseComponent12 Clone()
        {
            return new AnalyseComponent12(Name, Group, Concentration, ConcentrationPredefined,
                ConcentrationMinimum, ConcentrationMaximum, Function, FunctionFactors, GradSources,
                Uncertainty, Response, Identity) { ComponentStandart = ComponentStandart };
        }

        /// <summary>
        /// Falls back to Group for merged group components, which are named after the group.
        /// </summary>
        public override string ToString()
        {
            return !String.IsNullOrEmpty(Name) ? Name : Group;
        }
    }
}
