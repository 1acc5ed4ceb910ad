//=====================================================================================================================


//=====================================================================================================================

namespace Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7
{
    /// <summary>
    /// Режим компенсации воздуха - по пику воздуха, по содержанию воздуха, без компенсации
    /// </summary>
    public enum AirCorrectMode
    {
        /// <summary>
        /// None means no air compensation.
        /// </summary>
        None = 0,
        AirSeparate = 1,
        NoAirSeparate = 2
    }

    /// <summary>
    /// Способ определения концентрации компонента - прямой, по разности
    /// </summary>
    public enum DetectionWay
    {
        /// <summary>
        /// How the concentration is obtained, which also selects the uncertainty calculation.
        /// </summary>
        ByAnalyse = 0,
        ByDifference = 1
    }

    /// <summary>
    /// Метод определения компонента - обычный, опорный или неидентифицируемый
    /// </summary>
    public enum IdentityMethod
    {
        Usual = 0,
        Reper = 1,
        Undetected = 2,
        /// <summary>
        /// Undetected and Basic components are not checked in ComponentGraduation.
        /// </summary>
        Basic = 3,
        Confirmative = 4
    }

    /// <summary>
    /// Тип доли компонента в смеси - молярная, объемная или масовая
    /// </summary>
    public enum PartType
    {
        Molar = 0,
        Volume = 1,
        Mass = 2
    }

    /// <summary>
    /// Единицы доли компонента в смеси - единицы или проценты
    /// </summary>
    public enum PartUnits
    {
        /// <summary>
        /// Unity means a fraction of one, Percent a share out of 100.
        /// </summary>
        Unity = 0,
        Percent = 1,
        /// <summary>
        /// Mass concentration, mg/m³.
        /// </summary>
        mg_per_m3 = 2
    }

    /// <summary>
    /// Метки температур, которые указываются в поверочных компонентах
    /// </summary>
    public enum TemperatureToken
    {
        C00 = 0,
        C15 = 1,
        C20 = 2,
        C25 = 3
    }
}
