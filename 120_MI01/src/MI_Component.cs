/*
 * Represents one component in one injection: a concentration Xi plus an optional uncertainty,
 * layered over an MI_GradCheck_Component that supplies area, calibration, identity and injection.
 * Calc derives Xi either from the predefined concentration or from the peak area, and
 * MI_CalcComponent then aggregates these values across injections.
 */
using System;
using Rennodex.IO.ProjectAccess;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;
using MI_01.Calc;
using MI_01.Calc.GradCheck;

namespace MI_01
{
    public class MI_Component
    {
        private Injection _injection;

        public MI_Component()
        { }

        public MI_Component(MI_GradCheck_Component baseComponent)
        {
            BaseComponent = baseComponent;
        }

        //Материнские свойства
        public MIDicComponent DicComponent => BaseComponent.DicComponent;
        public double Area => BaseComponent.BaseComponent.Area;
        /// <summary>
        /// Null means "not overridden"; Udefines then returns the base component's Uncertainty.
        /// </summary>
        private double? _undefines;

        /// <summary>
        /// Injection связанный с данным компонентом
        /// </summary>
        public Injection Injection
        {
            // An injection set through SetInjection replaces the base component's injection, which
            // is also the volume Calc divides by.
            get { return _injection ?? BaseComponent.Injection; }
        }

        public void SetInjection(Injection injection)
        {
            _injection = injection;
        }

        //Проксирующие свойства
        /// <summary>
        /// Имя компонента
        /// </summary>
        public String Name
        {
            get
            {
                return BaseComponent.Name;
            }
        }

        /// <summary>
        /// Оригинальный компонент
        /// </summary>
        public MI_GradCheck_Component BaseComponent { get; private set; }

        /// <summary>
        /// Концентрация компонента
        /// </summary>
        public double Xi { get; private set; }

        /// <summary>
        /// Установить концентрацию
        /// </summary>
        /// <param name="concentration"></param>
        public void SetConcentration(double concentration)
        {
            Xi = concentration;
        }

        public double Udefines
        {
            get
            {
                return _undefines ?? BaseComponent.BaseComponent.Uncertainty;
            }
            set { _undefines = value; }
        }
        public IdentityMethod Identity
        {
            get { return BaseComponent.Identity; }
        }

        /// <summary>
        /// ByMethod0 copies the predefined concentration. Otherwise, with a calibration, Xi = Area
        /// / (b × Volume); for example, Area 200, b 50 and Volume 2 give 2. Without a calibration,
        /// Xi keeps its previous value, such as one set through SetConcentration.
        /// </summary>
        public void Calc()
        {
            if (Identity == IdentityMethod.ByMethod0)
                Xi = BaseComponent.BaseComponent.ConcentrationPredefined;
            else if (BaseComponent.HaveGrad)
                Xi = Area / (BaseComponent.b * Injection.Volume);
        }

        public override string ToString()
        {
            return BaseComponent.BaseComponent.Name;
        }
    }
}
