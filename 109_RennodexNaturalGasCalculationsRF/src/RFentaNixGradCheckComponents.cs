using System.Collections.Generic;
using Rennodex.IO.ProjectAccess;

namespace Rennodex.NaturalGas.Calculations.RFentaNix {
  /// <summary>Список компонентов, обработанных для расчета контроля грдуировки</summary>
  public class RFentaNixGradCheckComponents : List<RFentaNixGradCheckComponent> {
    /// <summary>Сонструктор, создающий компоненты для расчета контроля градуировки, пид основе даннго проекта</summary>
    /// <param name="components">Исходные компоненты</param>
    public RFentaNixGradCheckComponents(IEnumerable<Injection.Component> components) {
      // Runs of a substance already in the list join its entry, so each substance appears once.
      foreach (Injection.Component component in components) {
        if (!HaveThisComponent(component))
          Add(new RFentaNixGradCheckComponent(component));
        else
          GetComponent(component).ProcessComponent(component);
      }
    }

    /// <summary>Конструктор по умолчанию</summary>
    public RFentaNixGradCheckComponents() { }

    /// <summary>Ест ли данный компонент в списке</summary>
    /// <param name="component">Компонент для поиска</param>
    /// <returns>true - компонент найден в списке, false - компонент не найден</returns>
    public bool HaveThisComponent(Injection.Component component) {
      // Matching uses IsSameComponent, so this is true when any entry accepts the component, not
      // only when the same instance is stored.
      return !ReferenceEquals(GetComponent(component), null);
      
    }

    /// <summary>Возвращает компонент из списка, соответствющий переданному компоненту. Нал. проверка на краткое обозначение</summary>
    /// <param name="component">Компонент для поиска</param>
    /// <returns>компонент из списка, соответствющий переданному компоненту</returns>
    public RFentaNixGradCheckComponent GetComponent(Injection.Component component) {
      // Returns the first matching entry in list order, or null when none match.
      foreach (RFentaNixGradCheckComponent CheckComponent in this) {
        if (CheckComponent.IsSameComponent(component)) {
          return CheckComponent;
        }
      }
      return null;
    }
  }
}
