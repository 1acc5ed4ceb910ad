/*
 * Checks the graduation points behind each component of one reference injection and records
 * results and remarks for each component. The constructor does all the work. For each component it
 * resolves the graduation identifiers against the full injection list, builds a ComponentCheckGrad
 * keyed by component name, and groups the enabled graduation injections by the component's
 * predefined concentration; when the component has at least one identifier, it then runs
 * Calculate. Calculate fits log-log coefficients for function code 4, derives per-injection
 * responses and per-level mean, spread and uncertainty data, adds remarks, and folds critical
 * remarks into IsGradOk. The public properties are read after construction, for example by the web
 * report builder.
 */
using System;
using System.Collections.Generic;
using Rennodex.IO.ProjectAccess;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;
using Rennodex.NaturalGas.IO.Reporting;
using Rennodex.NaturalGas.Plugins.Base;
using Rennodex.NaturalGas.Plugins.Utils;
using Injection = Rennodex.IO.ProjectAccess.Injection;

namespace Rennodex.NaturalGas.Calculations.GOST_P_53367_2009
{
    public class GradCheck_P53367 
    {
        /// <summary> Настройки проверки
        /// </summary>
        private readonly Gost_P53367_GradCheck_Settings _options;

        /// <summary> Список не градуированных компонентов
        /// </summary>
        public List<String> NotGradComponent { get; private set; }

        /// <summary> Зачиненные компоненты отсутствуют в системе
        /// </summary>
        public bool IsMissingTrueComponent { get; private set; }

        /// <summary> Есть хотя бы один не зачиненный компонент
        /// </summary>
        public bool IsHaveNotTryComponent
        {
            get { return CountNotTrueComponent > 0; }
        }

        /// <summary> Счетчик не зачиненных компонентов
        /// </summary>
        public int CountNotTrueComponent { get; private set; }

        /// <summary> Результат проверки
        /// </summary>
        public bool IsGradOk { get; private set; }

        /// <summary> Инжекция для градуировки
        /// </summary>
        public Injection Injection { get; private set; }

        /// <summary>
        /// Enabled graduation injections that were actually used for some component, each listed
        /// once. Unlike GraduationAll, it leaves out disabled injections and injections that lack
        /// the component.
        /// </summary>
        private InjectionList _graduation;
        /// <summary> Список инжекций для градуировки
        /// </summary>
        public InjectionList Graduation
        {
            get { return _graduation; }
            set { _graduation = value; }
        }

        /// <summary> Список инжекций для градуировки
        /// </summary>
        public InjectionList GraduationAll { get; private set; }

        /// <summary>
        /// Per-component check results keyed by component name, filled by the constructor with one
        /// entry per component of the reference injection.
        /// </summary>
        private readonly Dictionary<string, ComponentCheckGrad> _gradDic;

        /// <summary> Словарь градуировочных точек по компонентам - необходим для анализа
        /// </summary>
        public Dictionary<string, ComponentCheckGrad> GradDic
        {
            get { return _gradDic; }
        }

        /// <summary>
        /// Looks up the component's entry in GOST_P_53367_2009.Dictionary by name and returns its
        /// maximum uncertainty for the predefined concentration, or NaN when the entry is null.
        /// </summary>
        private static double GetMaxUndefines(Injection.Component component)
        {
            GOST_P53367Component gostComponent = GOST_P_53367_2009.Dictionary[component.Name];
            if (object.ReferenceEquals(gostComponent, null))
                return double.NaN;

            return gostComponent.MaxUndefines(component.ConcentrationPredefined);
        }

        /// <summary>
        /// Relative uncertainty in percent: Uncertainty 0.03 at ConcentrationPredefined 1.5 gives
        /// 0.03 / 1.5 * 100 = 2. A zero concentration gives an infinite or NaN result from
        /// floating-point division, and a NaN uncertainty gives NaN.
        /// </summary>
        private static double GetUndefines(Injection.Component component)
        {
            return (component.Uncertainty / component.ConcentrationPredefined) * 100;
        }


        /// <summary> Конструктор
        /// </summary>
        /// <param name="injection">Эталонная инжекция для расчета</param>
        /// <param name="injectionAll">Все инжекции - для удобства расчета</param>
        /// <param name="checkSettings">Настройки для проверки</param>
        public GradCheck_P53367(Injection injection, InjectionList injectionAll, Gost_P53367_GradCheck_Settings checkSettings)
        {
            // IsGradOk starts true and is cleared only by Calculate, so a component that never
            // reaches Calculate cannot fail the check.
            IsGradOk = true;
            Injection = injection;
            _graduation = new InjectionList();
            GraduationAll = new InjectionList();
            _gradDic = new Dictionary<string, ComponentCheckGrad>();

            // IsMissingTrueComponent stays true only if no component turns out to be a true
            // component; CountNotTrueComponent counts the components that are not.
            IsMissingTrueComponent = true;
            CountNotTrueComponent = 0;
            NotGradComponent = new List<string>();
            _options = checkSettings;

            foreach (var component in injection.Components)
            {
                // This first pass gathers every graduation injection referenced by any component
                // into GraduationAll, once each. It includes disabled injections and injections
                // without this component, and skips identifiers that injectionAll cannot find.
                foreach (var graduation in component.Graduation)
                {
                    var inj = injectionAll.Find(graduation);
                    if (!object.ReferenceEquals(inj, null))
                    {
                        if (!GraduationAll.Contains(inj))
                            GraduationAll.Add(inj);
                    }
                }

                var compGrad = new ComponentCheckGrad(component);
                if (!compGrad.IsTrueComponent)
                    CountNotTrueComponent++;
                else
                    IsMissingTrueComponent = false;
                // A duplicate component name in the reference injection makes Dictionary.Add throw
                // an ArgumentException.
                _gradDic.Add(component.Name, compGrad);

                // The control parameter follows the function code: code 9 uses K, and code 4 uses
                // area or height according to the component's response type. Other codes do not
                // set it here.
                if (component.Function == 9)
                {
                    compGrad.ControlParameter = ControlParameter.K;
                }
                else if (component.Function == 4)
                {
                    compGrad.ControlParameter = component.ResponseType == Injection.ResponseType.Area
                                                    ? ControlParameter.Area
                                                    : ControlParameter.Height;
                }
                compGrad.Function = (TypeFunction)component.Function;

                // A component with no graduation identifiers is only recorded in NotGradComponent
                // and skips Calculate, so it adds no remarks and cannot clear IsGradOk.
                if (component.Graduation.Length == 0)
                {
                    NotGradComponent.Add(component.Name);
                }
                else
                {
                    // Each found, enabled injection that contains the component goes into both
                    // ConcentrationGradGroup and CalcGradGroup under that injection's predefined
                    // concentration. Injections with the same concentration therefore form one
                    // graduation level.
                    foreach (var graduation in component.Graduation)
                    {
                        var inj = injectionAll.Find(graduation);
                        if (!object.ReferenceEquals(inj, null))
                        {
                            var componentCurr = inj.Components.Find(component.Name);
                            if (!object.ReferenceEquals(componentCurr, null) && !inj.IsDisabled)
                            {
                                compGrad.ConcentrationGradGroup[componentCurr.ConcentrationPredefined].Add(inj);
                                compGrad.CalcGradGroup[componentCurr.ConcentrationPredefined].Add(inj);

                                if (_graduation.IndexOf(inj) <= -1)
                                    _graduation.Add(inj);
                            }
                        }
                    }

                    // Calculate also runs when every identifier was missing or disabled, in which
                    // case nothing was added to the groups above.
                    Calculate(compGrad);
                }
            }

        }

        /// <summary> Вычисление отклика в зависимости от выбора настрйки
        /// </summary>
        /// <param name="component">Компонент</param>
        /// <param name="responseType">Используемое значение</param>
        /// <returns></returns>
        public static double GetResponse(Injection.Component component, Injection.ResponseType responseType)
        {
            // Any response type other than Area selects Height.
            return responseType != Injection.ResponseType.Area ? component.Height : component.Area;
        }

        /// <summary> Вычисления по градуировочным точкам
        /// </summary>
        private void Calculate(ComponentCheckGrad componentCheckGrad)
        {
            var component = componentCheckGrad.Component;
            var respType = component.ResponseType;
            var calcGradGroup = componentCheckGrad.CalcGradGroup;

            // The GOST entry is used only inside branches that require IsTrueComponent.
            var curGost = GOST_P_53367_2009.Dictionary[component.Name];

            // For function code 9 a true component is expected at a single concentration, so more
            // than one group in CalcGradGroup adds a remark.
            if (componentCheckGrad.IsTrueComponent && componentCheckGrad.IsTrueFunction && component.Function == 9)
            {
                if (calcGradGroup.Count > 1)
                {
                    componentCheckGrad.AddRemark(Gost53367GradRemarks.DefinesMoreThanOneConcentration, double.NaN);
                }
            }

            List<double> lgr = new List<double>(), lgh = new List<double>(), lgc = new List<double>();
            // Starts at DateTime.MaxValue and is lowered to each earlier InjectionTime. Volume
            // therefore ends up as the volume of the earliest graduation injection across all
            // levels; when times are equal, the first one seen is kept.
            DateTime maxDateInjection = DateTime.MaxValue;

            // Для метода внешнего стандарта с линейными функциями предварительный расчет коэффициентов
            if (component.Function == 4)
            {
                // Each level is expected to hold three injections. Any other count adds a remark
                // carrying the concentration, and fewer than three adds a second remark as well.
                foreach (var conc in componentCheckGrad.ConcentrationGradGroup)
                {
                    if (conc.Value.Count != 3)
                    {
                        componentCheckGrad.AddRemark(Gost53367GradRemarks.CountGradPointsInLevelNot3, conc.Key);
                    }
                    if (conc.Value.Count < 3)
                    {
                        componentCheckGrad.AddRemark(Gost53367GradRemarks.CountGradPointsInLevelLess3, double.NaN);

                    }
                    foreach (var gradInjection in conc.Value)
                    {
                        var componentCur = gradInjection.Components.Find(component.Name);
                        // Each graduation injection adds one point to each log-log fit: log10 of
                        // the selected response, log10 of the height, and log10 of concentration
                        // times injection volume.
                        lgr.Add(Math.Log10(GetResponse(componentCur,respType)));
                        lgh.Add(Math.Log10(componentCur.Height));
                        lgc.Add(Math.Log10(componentCur.ConcentrationPredefined*gradInjection.Volume));
                        
                        // Объем пробы, переносимый в остальные градуировочные точки определяем по наиболее ранней
                        if (gradInjection.InjectionTime >= maxDateInjection)
                            continue;

                        componentCheckGrad.Volume = gradInjection.Volume;
                        maxDateInjection = gradInjection.InjectionTime;
                    }
                }
                // The fit of response against amount goes to Lgk and the fit of height against
                // amount goes to LgHk, with Y at index 0 and X at index 1. Lgk[1] and LgHk[1] are
                // later used as exponents in the volume correction.
                var paramBase = BaseFunction.CalcLinear(lgr, lgc);
                componentCheckGrad.Lgk[0] = paramBase.Y;
                componentCheckGrad.Lgk[1] = paramBase.X;

                paramBase = BaseFunction.CalcLinear(lgh, lgc);
                componentCheckGrad.LgHk[0] = paramBase.Y;
                componentCheckGrad.LgHk[1] = paramBase.X;

                // The lists are cleared so that, when mean responses are selected, the refit after
                // the level loop uses only the level means added there.
                lgr.Clear(); lgh.Clear(); lgc.Clear();

            }
            

            // Обработка градуировок и записывание данных
            //здесь же вычисление отклонений
            double vol = componentCheckGrad.Volume;
            // Counts injections over all levels; for function code 9 the total is compared with 3
            // after the loop.
            int countInjections = 0;
            foreach (var grad in calcGradGroup)
            {
                double conc = grad.Key;
                InjectionList gradList = grad.Value;

                // umin holds the uncertainty of the first injection of the level. Each later
                // injection must agree with its relative uncertainty under BaseFunction.Same with
                // precision 8; otherwise a remark is added and the level gets no RKj.
                Undefines umin = null, currUndef;
                ValuePairR resp = new ValuePairR(), respH = new ValuePairR();
                int count = 0;
                double max = double.MinValue, min = double.MaxValue, sumResp = 0, sumHeight = 0;
                bool isError = false;
                
                foreach (var injection in gradList)
                {
                    double curResp = double.NaN, curHeight = double.NaN;
                    count++;
                    countInjections++;

                    var component1 = injection.Components.Find(component.Name);

                    currUndef = new Undefines
                    {
                        Uog = GetUndefines(component1),
                        Uabs = component1.Uncertainty
                    };

                    // Norm checks apply only to true components. Inside the GOST concentration
                    // range, a NaN uncertainty adds one remark and an uncertainty above the norm
                    // adds another, tagged with the analysis and probe numbers combined by
                    // Helper.MakeDouble. Outside the range, a concentration remark is added
                    // instead.
                    if (componentCheckGrad.IsTrueComponent)
                    {
                        currUndef.Uo = curGost.Undefines(component1.ConcentrationPredefined);
                        currUndef.Umax = GetMaxUndefines(component1);

                        if (curGost.ConcentracionRange.ValueInRange(component1.ConcentrationPredefined))
                        {
                            if (Double.IsNaN(component1.Uncertainty))
                            {
                                componentCheckGrad.AddRemark(Gost53367GradRemarks.UndefinesNotSet, Double.NaN);
                            }
                            else if (currUndef.IsUndefinesAboveNormal)
                            {
                                componentCheckGrad.AddRemark(Gost53367GradRemarks.UndefinesAboveNormal,
                                                             Helper.MakeDouble(injection.AnalysisNumber,
                                                                               injection.ProbeNumber));
                            }
                        }
                        else
                        {
                            componentCheckGrad.AddRemark(Gost53367GradRemarks.ConcentrationAboveNormal,
                                                         component1.ConcentrationPredefined);
                        }
                    }

                    if (umin == null)
                    {
                        umin = currUndef;
                    }
                    else
                    {
                        if (!BaseFunction.Same(umin.Uog, currUndef.Uog, 8))
                        {
                            componentCheckGrad.AddRemark(Gost53367GradRemarks.UndefinesMoreThanOne,
                                                         component1.ConcentrationPredefined);
                            isError = true;
                        }
                    }

                    // For function code 9 each injection yields concentration times volume divided
                    // by response, for example 2 * 0.5 / 400 = 0.0025; height is treated the same
                    // way.
                    if (component.Function == 9)
                    {
                        curResp = component1.ConcentrationPredefined * injection.Volume / GetResponse(component1, respType);
                        curHeight = component1.ConcentrationPredefined * injection.Volume / component1.Height;
                    }
                    else if (component.Function == 4)
                    {
                        // For function code 4 the response is rescaled to the reference volume vol
                        // through the fitted slope. With vol 1.0, an injection volume of 0.5 and
                        // Lgk[1] = 1, the factor is (1.0 / 0.5)^(1 / 1) = 2.
                        curResp =  GetResponse(component1, respType);
                        curHeight = component1.Height;
                        
                        // When no earliest volume was stored, the first injection's volume becomes
                        // the reference, so that injection's own factor is 1.
                        if (double.IsNaN(vol))
                            vol = injection.Volume;

                        curResp *= Math.Pow(vol / injection.Volume, (1 / componentCheckGrad.Lgk[1]));
                        curHeight *= Math.Pow(vol / injection.Volume, (1 / componentCheckGrad.LgHk[1]));
                    }
                    max = Math.Max(curResp, max);
                    min = Math.Min(curResp, min);
                    sumResp += curResp;
                    sumHeight += curHeight;

                    resp.K.Add(injection.Identifier, curResp);
                    respH.K.Add(injection.Identifier, curHeight);

                    componentCheckGrad.UndefDic.Add(injection.Identifier, currUndef);
                }

                if (componentCheckGrad.IsTrueComponent && componentCheckGrad.IsTrueFunction)
                {
                    // kp is 0.8, except for function code 4 at concentrations above 13 and up to
                    // 50, where it is 0.65. It scales RKj.
                    double kp = 0.8;
                    if (component.Function == 4)
                    {
                        kp = conc > 13 && conc <= 50 ? 0.65 : kp; 
                    }

                    // Mid is the level mean, and Rkj is the spread as a percent of that mean:
                    // responses 98, 100 and 102 give 100 * 3 * 4 / 300 = 4.
                    resp.Mid = sumResp/count;
                    resp.Rkj = 100*count*(max - min)/sumResp;

                    respH.Mid = sumHeight/count;

                    // When mean responses are selected, each level adds one point to the later
                    // refit: log10 of the mean response, log10 of the mean height, and log10 of
                    // concentration times vol.
                    if (component.Function == 4 && _options.IsMidleResponce)
                    {
                        lgr.Add(Math.Log10(resp.Mid)); lgh.Add(Math.Log10(respH.Mid)); lgc.Add(Math.Log10(grad.Key*vol));
                    }

                    // RKj is derived only when all uncertainties of the level agreed, as kp times
                    // the square root of SubRootValue, and is then checked against the norm. A
                    // negative SubRootValue instead adds a remark that depends on whether
                    // ValueInRange15 accepts the concentration.
                    if (!isError && umin != null)
                    {
                        if (umin.SubRootValue >= 0)
                        {
                            resp.RKj = kp*Math.Sqrt(umin.SubRootValue);
                            if (resp.IsAboveNorm)
                            {
                                componentCheckGrad.AddRemark(Gost53367GradRemarks.RazmahIsAboveNorm, Double.NaN);
                            }
                        }
                        else if (umin.SubRootValue < 0)
                        {
                            if (curGost.ValueInRange15(conc))
                            {
                                componentCheckGrad.AddRemark(Gost53367GradRemarks.SubRootValueLess0InConcentration15, conc);
                            }
                            else
                            {
                                componentCheckGrad.AddRemark(Gost53367GradRemarks.UndefinesIsAbsurd, Double.NaN);
                            }
                            
                        }
                    }

                    // R and Rh receive one entry per level, and only for true components with a
                    // true function.
                    componentCheckGrad.R.Add(resp);
                    componentCheckGrad.Rh.Add(respH);
                    
                }
            }

            // Вычисление коэффициентов по выбранной функции + контроль за правильностью выбранной функции

            if (componentCheckGrad.IsTrueComponent && componentCheckGrad.IsTrueFunction)
            {
                // Code 9 expects exactly three injections in total and other codes expect exactly
                // two concentration levels; each deviation adds a remark.
                if (component.Function == 9)
                {
                    if (countInjections < 3)
                        componentCheckGrad.AddRemark(Gost53367GradRemarks.CountGradPointsLess3, Double.NaN);
                    if (countInjections > 3)
                        componentCheckGrad.AddRemark(Gost53367GradRemarks.ContGradPointsMore3, Double.NaN);
                }
                else
                {
                    if (componentCheckGrad.ConcentrationGradGroup.Count < 2)
                        componentCheckGrad.AddRemark(Gost53367GradRemarks.CountGradLevelLess2, Double.NaN);
                    if (componentCheckGrad.ConcentrationGradGroup.Count > 2)
                        componentCheckGrad.AddRemark(Gost53367GradRemarks.CountGradLevelMore2, Double.NaN);
                }

                // IsGradOk is combined with AND across components, so one component with critical
                // remarks keeps the whole check failed.
                IsGradOk &= !componentCheckGrad.HaveCriticalRemarks;
            }

            if (component.Function == 9)
            {
                // FunctionFactors[1] must match Kmid at the report rounding length, otherwise an
                // analytic coefficient remark is added. This check runs for components that are
                // not true as well.
                if (!BaseFunction.Same(component.FunctionFactors[1], componentCheckGrad.Kmid,
                                      _options.ReportRoundLength))
                {
                    componentCheckGrad.AddRemark(Gost53367GradRemarks.AnalyticKoeffIsFail, Double.NaN);
                }
            }
            else if (component.Function == 4)
            {
                // With mean responses selected, Lgk and LgHk are refitted from the level means,
                // replacing the first-pass fit that the volume correction already used, and no
                // comparison with stored factors is made. Otherwise both stored factors must match
                // the first-pass Lgk at the report rounding length.
                if (_options.IsMidleResponce)
                {
                    var paramBase = BaseFunction.CalcLinear(lgr, lgc);
                    componentCheckGrad.Lgk[0] = paramBase.Y;
                    componentCheckGrad.Lgk[1] = paramBase.X;

                    paramBase = BaseFunction.CalcLinear(lgh, lgc);
                    componentCheckGrad.LgHk[0] = paramBase.Y;
                    componentCheckGrad.LgHk[1] = paramBase.X;
                }
                else
                {
                    if (!BaseFunction.Same(component.FunctionFactors[1], componentCheckGrad.Lgk[1]
                                     , _options.ReportRoundLength)
                    || !BaseFunction.Same(component.FunctionFactors[0], componentCheckGrad.Lgk[0]
                                     , _options.ReportRoundLength))
                    {
                        componentCheckGrad.AddRemark(Gost53367GradRemarks.AnalyticKoeffIsFail, Double.NaN);
                    }
                }
            }
        }
    }
}
