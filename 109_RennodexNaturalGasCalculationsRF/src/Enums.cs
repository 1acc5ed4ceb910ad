namespace Rennodex.NaturalGas.Calculations.RFentaNix {

  /// <summary>Шаблон</summary>
  public enum ReportTemplate {
    /// <summary>Standart</summary>
    Standart, 
    /// <summary>Рекомендации Газпром</summary>
    RFentaNix
  }

  /// <summary>Общие удаленные граничные условия</summary>
  public enum RFentaNixRemark {
    /// <summary>Найдены разные градуировки</summary>
    HaveDifferentGrad,
    /// <summary>Найдены градуировки с разными компонентами</summary>
    HaveDifferentComponents,
    /// <summary>Поправка на объем доз была отменена, так как в результате расчета получились отрицательные концентрации</summary>
    AirCorrectionIsAborted
  }

  /// <summary>Общие проблемы для контроля грдуировки</summary>
  public enum RFentaNix_GradCheckCommonRemark {
    /// <summary>Слишком мало компонентом для расчета</summary>
    ComponentsIsAbsent = 1,
    /// <summary>Слишком мало градуировок для расчета</summary>
    HaveNoGrad
  }
  /// <summary>Причины негодного значения контроля градуировки</summary>
  public enum RFentaNixGradCheckComponentInfo {
    /// <summary>Концентрация компонента не входит в рекомендуемый диапазон</summary>
    ConcentrationNotInRange = 1,
    /// <summary>Для ГСО нужно указать его номинальное значение</summary>
    Need2SetConcentration,
    /// <summary>Не указана неопределенность</summary>
    UncertaintyNotSet,
    /// <summary>У компонента, обозначающего ПГС. отличается Концентрация или неопределенность</summary>
    DifferentGso,
    /// <summary>У компонента, обозначающего ГСО указаны концентрации различающиеся более чем в 10 раз</summary>
    DifferentMore10,
    /// <summary>Компонента в проекте нет в справочнике</summary>
    NotRFentaNix, 
    /// <summary>Градуировочная функция компонента не соответствует функции вида Kmid·X</summary>
    NotKmidXFucntion,
    /// <summary>Градуировочная функция компонента не соответствует функции вида lg(X)</summary>
    NotLgXFucntion,
    /// <summary>Компонент должен определяться на детекторе ДПР</summary>
    NotTcd,
    /// <summary>Компонент должен определяться на детекторе ПИД</summary>
    NotFpd,
    /// <summary>Расчетноре RK превшвет норму</summary>
    RkAboveNorm,
    /// <summary>Градуировок меньше чем положено</summary>
    Not3Grad
  }
}
