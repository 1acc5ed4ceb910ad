using System.Collections.Generic;
using Rennodex.IO.ProjectAccess;
using Rennodex.NaturalGas.Plugins.Utils;

namespace Rennodex.NaturalGas.Calculations.RFentaNix {
  /// <summary>Класс содержит расчет и возможность построить отчет контроля градуировки по РГазпром 5.9</summary>
  public class RFentaNixGradCheck : BaseCalculation<PluginFentaNixGradCheckSettings> {
    /// <summary>Для проверки выбрана одна хроматограмма? Если да, то градуировочные хроматограммы подбираются среди всех хроматограмм.</summary>
    public bool IsSingleChomatogram { get; private set; }

    /// <summary>Общий результат контроля градуировки - годен или не годен</summary>
    public bool Result { get; private set; }

    /// <summary>описания причин негодности контроля градуировки для каждого вещества, по которым неоходимо общий результат установить в не годене</summary>
    public Remark<RFentaNixGradCheckComponentInfo> ResultRemarks { get; private set; }

    /// <summary>Подготовленные рассчитанные компоненты</summary>
    public RFentaNixGradCheckComponents CheckComponents { get; private set; }


    /// <summary>Общие заметки, которые возможны вообще, даже если нет расчитанных градуировок, или компоуенов</summary>
    public Remark<RFentaNix_GradCheckCommonRemark> Remarks { get; private set; }

    /// <summary>Хроматограммы которые являются градуировочными</summary>
    public InjectionList GradChroms { get; private set; }


    /// <summary>описания причин негодности контроля градуировки для каждого вещества, по которым неоходимо общий результат установить в не годене</summary>
    public static Remark<RFentaNixGradCheckComponentInfo> CriticalRemarks = new Remark<RFentaNixGradCheckComponentInfo> {
      RFentaNixGradCheckComponentInfo.DifferentGso, RFentaNixGradCheckComponentInfo.Need2SetConcentration, RFentaNixGradCheckComponentInfo.NotFpd,RFentaNixGradCheckComponentInfo.NotTcd, RFentaNixGradCheckComponentInfo.RkAboveNorm,
      RFentaNixGradCheckComponentInfo.Not3Grad, RFentaNixGradCheckComponentInfo.NotKmidXFucntion,  RFentaNixGradCheckComponentInfo.NotLgXFucntion
    };

    /// <summary>Конструктор с расчетом контроля градуировки по Рекомендациям Газпром</summary>
    /// <param name="data">Настройки расчета</param>
    public RFentaNixGradCheck(CalculationData data) :
      base(data) {
      Remarks = new Remark<RFentaNix_GradCheckCommonRemark>();
      // With exactly one chromatogram selected, calibration runs are searched among all
      // chromatograms; otherwise the selected ones are used directly.
      IsSingleChomatogram = CheckChroms.Count == 1;
      // Order matters: components must be collected before the concentration check, and the
      // concentration check must run before RK, since RK reads the remarks it writes.
      CollectGradChroms(IsSingleChomatogram ? Helper.GetGradChroms(CheckChroms[0], AllChroms) : CheckChroms);
      // Первоначально выполняем проверку концентраций 
      CheckConcentration(CheckComponents);
      //Проводим расчет RK
      CalcRK(CheckComponents);
      //Подводим итоги, если все компоненты прошли проверку - тогда все годно, иначе - получаем по кадому компоненту причины не годности и общую переменную на годность устанавливаем в какой либо
      CalcResult();
    }

    /// <summary>Вычисляет результат расчета </summary>
    private void CalcResult() {
      ResultRemarks = new Remark<RFentaNixGradCheckComponentInfo>();
      foreach (RFentaNixGradCheckComponent component in CheckComponents) {
        // Only remarks listed in CriticalRemarks fail the result; others such as UncertaintyNotSet
        // or DifferentMore10 are reported but keep the check passing.
        ResultRemarks += component.Info.Intersect(CriticalRemarks);
      }
      // An empty component list leaves no remarks, so the overall result is a pass.
      Result = ResultRemarks.Count == 0;
    }

    /// <summary>Провкря концентраций в хроматограмме</summary>
    /// <param name="components">Компоненты</param>
    private void CheckConcentration(IEnumerable<RFentaNixGradCheckComponent> components) {
      foreach (RFentaNixGradCheckComponent component in components) {
        component.CheckConcentration();
      }
    }

    /// <summary>Расчет RK</summary>
    /// <param name="components">Компоненты</param>
    private void CalcRK(IEnumerable<RFentaNixGradCheckComponent> components) {
      foreach (RFentaNixGradCheckComponent component in components) {
        component.CalcRk();
      }
    }


    /// <summary>Группируем вещества в инжекции</summary>
    /// <param name="components">Вещества до группировки</param>
    /// <returns>Вещества после группировки</returns>
    private Injection.ComponentList GroupComponents(Injection.ComponentList components) {
      var groupComponents = new Injection.ComponentList(components.Injection);
      var otherComponents = new Injection.ComponentList(components.Injection);
      RFentaNixComponent refComponent;
      foreach (Injection.Component component in components) {
        refComponent = RFentaNix.RFentaNixDictionary[component];
        // Components whose reference function is the ГСО type are kept as they are; everything
        // else goes through the shared grouping helper.
        if (!ReferenceEquals(refComponent, null) && refComponent.TypeFunction == TypeFunction.ГСО) {
          groupComponents.Add(component);
        } else {
          otherComponents.Add(component);
        }
      }
      foreach (Injection.Component component in Helper.GroupComponents(otherComponents)) {
        groupComponents.Add(component);
      }
      return groupComponents;
    }


    /// <summary>Получить список компонентом для обработки из списка хроматограмм</summary>
    /// <param name="list">Список хроматограмм</param>
    /// <param name="needGroup">Группировать компоненты в хроматограммах или нет</param>
    /// <returns>список компонентом для обработки из списка хроматограмм</returns>
    private IEnumerable<Injection.ComponentList> GetListOfComponentList(IEnumerable<Injection> list, bool needGroup) {
      var res = new List<Injection.ComponentList>();
      foreach (Injection injection in list) {
        // Grouping is optional; with needGroup false the injection's own component list is passed
        // through unchanged.
        res.Add(needGroup ? GroupComponents(injection.Components) : injection.Components);
      }
      return res;
    }

    /// <summary>Получен проработанный проект компонентов для расчета</summary>
    /// <param name="listComponents">Исходный проект компонентов</param>
    /// <returns>Проработанный проект компонентов для расчета </returns>
    private RFentaNixGradCheckComponents GetCheckComponents(IEnumerable<Injection.ComponentList> listComponents) {
      var res = new RFentaNixGradCheckComponents();
      foreach (Injection.ComponentList components in listComponents) {
        foreach (Injection.Component component in components) {
          var isNew = true;
          // A component that matches an existing entry is absorbed into it, so each substance
          // appears once across all injections.
          foreach (RFentaNixGradCheckComponent rFentaNix in res) {
            if (rFentaNix.ProcessComponent(component)) {
              isNew = false;
              break;
            }
          }
          if (isNew) {
            var fentaNixComponent = new RFentaNixGradCheckComponent(component);
            // A new entry is kept only if its first component had a valid concentration and
            // response; otherwise it is dropped, and a later valid occurrence can start it again.
            if (fentaNixComponent.Count > 0) {
              res.Add(fentaNixComponent);
            }
          }
        }
      }
      return res;
    }

    /// <summary>Собирает хроматограммы, в которых присутствуют калибровки и запоминает их</summary>
    /// <param name="list">Входящий список хроматограмм</param>
    private void CollectGradChroms(InjectionList list) {
      GradChroms = list;
      // Components are grouped within each injection before collection.
      IEnumerable<Injection.ComponentList> componentList = GetListOfComponentList(list, true);
      CheckComponents = GetCheckComponents(componentList);
    }

  }
}
