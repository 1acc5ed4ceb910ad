/*
 * Builds the dictionary that the calculation classifies chromatogram peaks against. The
 * constructor first fills group templates keyed 6, 7 and 8. It then adds the fixed components with
 * their ranges, detectors and accuracy figures, plus two H2S entries that stay out of the main
 * collection and are chosen by detector. Update merges a reference set into the dictionary: H2S
 * data goes to both H2S entries, elements the base Update accepts go there, and the rest are
 * either marked non-true or become new entries copying a group template. Lookups never return
 * null; a miss falls through name, group and H2S to DefaultComponent.
 */
using System.Collections.Generic;
using Rennodex.IO.ProjectAccess;
using Rennodex.NaturalGas.Plugins.Base;
using ChromInjection = Rennodex.IO.ProjectAccess.Injection;

namespace Rennodex.NaturalGas.Calculations.RFentaNix
{
    public class RFentaNixDictionary : ComponentDictionary
    {
        /// <summary>
        /// Shared sentinel returned on a miss. Callers detect it by reference, and it is marked
        /// non-true.
        /// </summary>
        public static RFentaNixComponent DefaultComponent = new RFentaNixComponent("Null") { IsTrueRFentaNixComponent = false, Formula = "Null" };
        /// <summary>
        /// O2, N2, H2SHi and H2SLo are static but reassigned by every constructor call, so they
        /// refer to the entries of the most recently built dictionary.
        /// </summary>
        public static RFentaNixComponent O2 { get; private set; }
        public static RFentaNixComponent N2 { get; private set; }
        public static RFentaNixComponent H2SHi { get; private set; }
        public static RFentaNixComponent H2SLo { get; private set; }
        /// <summary>
        /// Keyed 6, 7 and 8, with 8 also taking every larger count. FillVirtualGroup fills it, and
        /// Update uses the entries as templates.
        /// </summary>
        private Dictionary<uint, RFentaNixComponent> _groupComponents;
        /// <summary>
        /// The two H2S variants. They are created but never added, so base lookups never return
        /// them and FindH2S chooses between them.
        /// </summary>
        private List<RFentaNixComponent> _doubleComponents;

        /// <summary>
        /// When the element matches H2SHi, pushes its info into both H2S variants and returns true.
        /// Otherwise returns false so that Update tries its other paths.
        /// </summary>
        private bool UpdateH2SInfo(IComponentElement element)
        {
            if (!H2SHi.IsSame(element))
                return false;
            foreach (RFentaNixComponent rFentaNixComponent in _doubleComponents)
                rFentaNixComponent.UpdateComponentInfo(element);
            return true;
        }

        #region update

        /// <summary>
        /// Loads the reference table from the path, turns it into a plain ComponentDictionary and
        /// merges it through the overload below.
        /// </summary>
        public void Update(string referenceSetPath)
        {
            bool resultBool;
            Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7.ReferenceTable referenceTable = Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7.ReferenceTable.Load(referenceSetPath, out resultBool);
            ComponentDictionary dic = new ComponentDictionary();
            dic.Load(referenceTable);
            Update(dic);
        }

        public void Update(ComponentDictionary dic)
        {
            // Each element is tried in this order: H2S first, then whatever the base Update
            // accepts, then grouping by count.
            foreach (var element in dic.Values)
            {
                if (UpdateH2SInfo(element))
                    continue;
                if (base.Update(element))
                    continue;

                // For example, a count of 10 becomes 8 and takes the Октаны+ template, while a
                // count of 6 takes Гексаны.
                uint countC = BaseFunction.GetCountC(element.Formula);
                countC = countC > 8 ? 8 : countC; //Октаны +

                // After clamping, only counts below 6 reach this branch. Such elements are added
                // by name and synonyms but marked non-true, so lookups find them while they stay
                // excluded as true components.
                if (countC < 6 || countC > 8)
                {
                    string[] array = element.Synonyms as string[];
                    AddComponent(element.Name, array).IsTrueRFentaNixComponent = false;
                    continue;
                }

                // Each element gets its own new component; the template object is never added
                // itself.
                AddElement(Combine(_groupComponents[countC], element));
            }
        }

        /// <summary>
        /// UpdateComponentInfo runs before CopyCalcInfo. The element supplies identity data, and
        /// the template supplies range, detectors, function and accuracy figures; the template's
        /// Detectors list ends up shared.
        /// </summary>
        private RFentaNixComponent Combine(RFentaNixComponent groupComponent, IComponentElement value)
        {
            RFentaNixComponent rFentaNixComponent = new RFentaNixComponent(value.Name);
            rFentaNixComponent.UpdateComponentInfo(value);
            rFentaNixComponent.CopyCalcInfo(groupComponent);

            return rFentaNixComponent;
        }

        #endregion

        /// <summary>
        /// Registers the component before returning it, so the fluent setters that follow configure
        /// the stored object.
        /// </summary>
        public RFentaNixComponent AddComponent(string componentName, params string[] synonyms)
        {
            RFentaNixComponent rFentaNixComponent = CreateComponent(componentName, synonyms);
            AddElement(rFentaNixComponent);
            return rFentaNixComponent;
        }

        /// <summary>
        /// Builds a component without registering it; the H2S variants are made this way.
        /// </summary>
        public RFentaNixComponent CreateComponent(string componentName, params string[] synonyms)
        {
            RFentaNixComponent rFentaNixComponent = new RFentaNixComponent(componentName);
            rFentaNixComponent.AddSynonyms(synonyms);
            return rFentaNixComponent;
        }

        /// <summary>
        /// FillVirtualGroup has to run first so that _groupComponents exists before any Update.
        /// </summary>
        public RFentaNixDictionary(bool fill = true)
        {
            // Neither detector set contains TCD12, so components given one of them match only the
            // detectors it lists.
            ChromInjection.DetectorType[] tcd = new[] { ChromInjection.DetectorType.TCD1, ChromInjection.DetectorType.TCD2 };
            ChromInjection.DetectorType[] fid = new[] { ChromInjection.DetectorType.FID };

            FillVirtualGroup();
            AddComponent("Метан", "CH4")
                .SetConcentrationRange(5, 95)
                .SetAvailableDetectors(tcd)
                .SetFunction(TypeFunction.Area)
                .SetAccuracy(2)
                .SetBr(0.4)
                .SetR(1.1);

            AddComponent("Этан", "C2H6")
                .SetConcentrationRange(3, 30)
                .SetAvailableDetectors(tcd)
                .SetFunction(TypeFunction.Area)
                .SetAccuracy(4)
                .SetBr(0.8)
                .SetR(2.2);

            AddComponent("Пропан", "C3H8")
                .SetConcentrationRange(1, 40)
                .SetAvailableDetectors(tcd)
                .SetFunction(TypeFunction.Area)
                .SetAccuracy(6)
                .SetBr(0.9)
                .SetR(2.5);

            AddComponent("Изобутан", "и-C4H10")
                .SetConcentrationRange(0.5, 10)
                .SetAvailableDetectors(tcd)
                .SetFunction(TypeFunction.Area)
                .SetAccuracy(5.5)
                .SetBr(1.1)
                .SetR(3);

            AddComponent("н-Бутан", "C4H10")
                .SetConcentrationRange(0.2, 10)
                .SetAvailableDetectors(tcd)
                .SetFunction(TypeFunction.Area)
                .SetAccuracy(6)
                .SetBr(0.75)
                .SetR(2);

            AddComponent("Изопентан", "и-C5H12")
                .SetConcentrationRange(0.05, 5)
                .SetAvailableDetectors(tcd)
                .SetFunction(TypeFunction.Area)
                .SetAccuracy(10)
                .SetBr(2.5)
                .SetR(7);

            AddComponent("н-Пентан", "C5H12")
                .SetConcentrationRange(0.05, 3)
                .SetAvailableDetectors(tcd)
                .SetFunction(TypeFunction.Area)
                .SetAccuracy(8.5)
                .SetBr(2)
                .SetR(5.5);

            AddComponent("Неопентан", "нео-C5H12")
                .SetConcentrationRange(0.0005, 0.2)
                .SetAvailableDetectors(tcd)
                .SetFunction(TypeFunction.Area)
                .SetAccuracy(24)
                .SetBr(5)
                .SetR(14);

            AddComponent("Диоксид углерода", "CO2")
                .SetConcentrationRange(0.01, 10)
                .SetAvailableDetectors(tcd)
                .SetFunction(TypeFunction.Area)
                .SetAccuracy(16)
                .SetBr(4)
                .SetR(11);

            AddComponent("Гелий", "He")
                .SetConcentrationRange(0.001, 0.5)
                .SetAvailableDetectors(tcd)
                .SetFunction(TypeFunction.Area)
                .SetAccuracy(32)
                .SetBr(9)
                .SetR(25);

            AddComponent("Водород", "H2")
                .SetConcentrationRange(0.001, 0.5)
                .SetAvailableDetectors(tcd)
                .SetFunction(TypeFunction.Area)
                .SetAccuracy(30)
                .SetBr(7)
                .SetR(19);

            // The stored O2 and N2 objects are kept so that RFentaNix.IsO2 and IsN2 can compare
            // lookups by reference.
            O2 = AddComponent("Кислород", "O2")
                .SetConcentrationRange(0.01, 2)
                .SetAvailableDetectors(tcd)
                .SetFunction(TypeFunction.Area)
                .SetAccuracy(20)
                .SetBr(5)
                .SetR(14);

            N2 = AddComponent("Азот", "N2")
                .SetConcentrationRange(0.1, 15)
                .SetAvailableDetectors(tcd)
                .SetFunction(TypeFunction.Area)
                .SetAccuracy(24)
                .SetBr(6)
                .SetR(17);

            // The two H2S entries share a name and synonym but split the range at 0.1. The high
            // one is read on TCD1 or TCD2 by area; the low one is read on FID by height.
            H2SHi = CreateComponent("Сероводород", "H2S")
                .SetConcentrationRange(0.1, 7)
                .SetAvailableDetectors(tcd)
                .SetFunction(TypeFunction.Area)
                .SetAccuracy(6)
                .SetBr(1.5)
                .SetR(4);
            // SetIsSera marks this entry as sulphur, but GetParameter excludes H2SLo by reference,
            // so its accuracy, Br and R stay 14, 3 and 9.
            H2SLo = CreateComponent("Сероводород", "H2S")
                .SetConcentrationRange(0.0001, 0.1)
                .SetAvailableDetectors(fid)
                .SetFunction(TypeFunction.Height)
                .SetAccuracy(14)
                .SetBr(3)
                .SetR(9)
                .SetIsSera();
            _doubleComponents = new List<RFentaNixComponent>() { H2SHi, H2SLo };

            // Each sulphur compound gets the same broad range. Its accuracy figures come from the
            // concentration bands in RFentaNixComponent.GetParameter, not from setters.
            AddComponent("Серооксид углерода", "").SetConcentrationRange(0.0001, 0.05).SetAvailableDetectors(fid).SetFunction(TypeFunction.Height).SetIsSera();
            AddComponent("Сероуглерод").SetConcentrationRange(0.0001, 0.05).SetAvailableDetectors(fid).SetFunction(TypeFunction.Height).SetIsSera();
            AddComponent("Метилмеркаптан", "CH3SH").SetConcentrationRange(0.0001, 0.05).SetAvailableDetectors(fid).SetFunction(TypeFunction.Height).SetIsSera();
            AddComponent("Этилмеркаптан", "C2H5SH").SetConcentrationRange(0.0001, 0.05).SetAvailableDetectors(fid).SetFunction(TypeFunction.Height).SetIsSera();
            AddComponent("Карбонилсульфид", "COS").SetConcentrationRange(0.0001, 0.05).SetAvailableDetectors(fid).SetFunction(TypeFunction.Height).SetIsSera();
            AddComponent("и-Пропилмеркаптан", "Изопропилмеркаптан").SetConcentrationRange(0.0001, 0.05).SetAvailableDetectors(fid).SetFunction(TypeFunction.Height).SetIsSera();
            AddComponent("н-Пропилмеркаптан", "C3H7SH").SetConcentrationRange(0.0001, 0.05).SetAvailableDetectors(fid).SetFunction(TypeFunction.Height).SetIsSera();
            AddComponent("2-Метил-2-пропилмеркаптан", "Трет-бутилмеркаптан").SetConcentrationRange(0.0001, 0.05).SetAvailableDetectors(fid).SetFunction(TypeFunction.Height).SetIsSera();
            AddComponent("2-Метил-1-пропилмеркаптан", "Изобутилмеркаптан").SetConcentrationRange(0.0001, 0.05).SetAvailableDetectors(fid).SetFunction(TypeFunction.Height).SetIsSera();
            AddComponent("1-Метил-1-пропилмеркаптан", "Втор-бутилмеркаптан").SetConcentrationRange(0.0001, 0.05).SetAvailableDetectors(fid).SetFunction(TypeFunction.Height).SetIsSera();
            AddComponent("1-Бутилмеркаптан", "C4H9SH").SetConcentrationRange(0.0001, 0.05).SetAvailableDetectors(fid).SetFunction(TypeFunction.Height).SetIsSera();
            AddComponent("Диметилсульфид", "CH3SCH3").SetConcentrationRange(0.0002, 0.05).SetAvailableDetectors(fid).SetFunction(TypeFunction.Height).SetIsSera();
            AddComponent("Диэтилсульфид", "C2H5SC2H5").SetConcentrationRange(0.0002, 0.05).SetAvailableDetectors(fid).SetFunction(TypeFunction.Height).SetIsSera();
            AddComponent("Тетрагидротиофен", "Тиолан", "(CH2CH2)2S").SetConcentrationRange(0.0002, 0.05).SetAvailableDetectors(fid).SetFunction(TypeFunction.Height).SetIsSera();
            AddComponent("Диэтилдисульфид", "C2H5SSC2H5").SetConcentrationRange(0.0002, 0.05).SetAvailableDetectors(fid).SetFunction(TypeFunction.Height).SetIsSera();
        }

        /// <summary>
        /// A second call on the same instance would throw, because the existing dictionary is kept
        /// and Dictionary.Add rejects the keys 6, 7 and 8 already present.
        /// </summary>
        private void FillVirtualGroup()
        {
            ChromInjection.DetectorType[] tcds = new[] { ChromInjection.DetectorType.TCD1, ChromInjection.DetectorType.TCD2 };
            _groupComponents = _groupComponents ?? new Dictionary<uint, RFentaNixComponent>();
            _groupComponents.Add(6, new RFentaNixComponent("Гексаны")
                .SetConcentrationRange(0.02, 2)
                .SetAvailableDetectors(tcds)
                .SetFunction(TypeFunction.Area)
                .SetAccuracy(8.5)
                .SetBr(2)
                .SetR(5.5));

            _groupComponents.Add(7, new RFentaNixComponent("Гептаны")
                .SetConcentrationRange(0.02, 1)
                .SetAvailableDetectors(tcds)
                .SetFunction(TypeFunction.Area)
                .SetAccuracy(16)
                .SetBr(4)
                .SetR(11));

            _groupComponents.Add(8, new RFentaNixComponent("Октаны+")
                .SetConcentrationRange(0.02, 0.2)
                .SetAvailableDetectors(tcds)
                .SetFunction(TypeFunction.Area)
                .SetAccuracy(32)
                .SetBr(8)
                .SetR(22));
        }

        public RFentaNixComponent FindByName(ChromInjection.Component component)
        {
            return FindByString(component, component.Name);
        }

        public RFentaNixComponent FindByGroup(ChromInjection.Component component)
        {
            return FindByString(component, component.Group);
        }

        /// <summary>
        /// A hit in the base collection wins. On a miss the string is tried as an H2S name, and the
        /// peak's detector then picks the variant.
        /// </summary>
        private RFentaNixComponent FindByString(ChromInjection.Component component, string value)
        {
            RFentaNixComponent rFentaNixComponent = base.Find(value) as RFentaNixComponent;
            if (!ReferenceEquals(rFentaNixComponent, null))
                return rFentaNixComponent;
            return FindH2S(component, value);
        }

        /// <summary>
        /// Names that are not H2S give DefaultComponent. For an H2S name, the first variant whose
        /// detectors include the peak's detector wins, H2SHi before H2SLo. A peak on any other
        /// detector, TCD12 included, still gets DefaultComponent.
        /// </summary>
        protected RFentaNixComponent FindH2S(ChromInjection.Component component, string componentName)
        {
            if (!H2SHi.IsSame(componentName))
                return DefaultComponent;
            foreach (RFentaNixComponent rFentaNixComponent in this._doubleComponents)
            {
                if (rFentaNixComponent.IsComponentOnMyDetector(component))
                    return rFentaNixComponent;
            }
            return DefaultComponent;
        }

        /// <summary>
        /// The group is tried only when the name lookup, including its H2S step, yields
        /// DefaultComponent.
        /// </summary>
        protected RFentaNixComponent Find(ChromInjection.Component component)
        {
            RFentaNixComponent rFentaNixComponent = FindByName(component);
            if (!ReferenceEquals(rFentaNixComponent, DefaultComponent))
                return rFentaNixComponent;
            return FindByGroup(component);
        }

        public RFentaNixComponent this[ChromInjection.Component component]
        {
            get { return Find(component); }
        }

        /// <summary>
        /// Goes straight to the base collection without the H2S step. This class never adds the H2S
        /// variants there, so an H2S name returns DefaultComponent through this indexer.
        /// </summary>
        public RFentaNixComponent this[string component]
        {
            get
            {
                RFentaNixComponent rFentaNixComponent = base.Find(component) as RFentaNixComponent;
                if (!ReferenceEquals(rFentaNixComponent, null))
                    return rFentaNixComponent;
                return DefaultComponent;
            }
        }
    }
}
