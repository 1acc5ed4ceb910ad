/*
 * Holds one component's measurement description: its allowed concentration range, the detectors it
 * may be read on, whether area or height is used, and its accuracy, Br and R figures.
 * RFentaNixDictionary builds instances fluently, and each Set method mutates and returns the same
 * object. GetAccuracy, GetBr and GetR share one lookup: sulphur components other than the
 * low-range H2S entry read fixed values from concentration bands, and every other component
 * returns its stored figures. CopyCalcInfo lets a concrete component take over a group template's
 * settings.
 */
using System;
using System.Collections.Generic;
using Rennodex.IO.ProjectAccess;
using Rennodex.NaturalGas.Plugins.Base;
using RennodexInjection = Rennodex.IO.ProjectAccess.Injection;

namespace Rennodex.NaturalGas.Calculations.RFentaNix
{
    public class RFentaNixComponent : ComponentElement
    {
        #region реализация подкомпонентов

        #region атрибуты

        public TypeFunction TypeFunction { get; private set; }
        /// <summary>
        /// When true, IsComponentOnMyDetector accepts any detector without looking at Detectors.
        /// </summary>
        public bool AnyDetector { get; private set; }
        public List<RennodexInjection.DetectorType> Detectors { get; private set; }
        private double Br { get; set; }
        private double R { get; set; }
        private double Accuracy { get; set; }

        #endregion

        #region методы

        #region параметры по умолчанию

        private enum ReferenceParameter
        {
            Accuracy,
            Br,
            R,
        }

        private double GetValue(ReferenceParameter parameter, double accuracy, double br, double r)
        {
            switch (parameter)
            {
                case ReferenceParameter.Accuracy: return accuracy;
                case ReferenceParameter.Br: return br;
                case ReferenceParameter.R: return r;
                default: return double.NaN;
            }
        }

        /// <summary>
        /// For sulphur components except H2SLo, the band decides and not the stored figure. For
        /// example, a concentration of 0.003 falls in (0.001, 0.005] and gives accuracy 27, Br 5
        /// and R 14. The first band is closed at 0.0001; the others are open at their lower end.
        /// </summary>
        private double GetParameter(ReferenceParameter parameter, double concentration)
        {
            if (IsSera && !ReferenceEquals(RFentaNixDictionary.H2SLo, this))
            {
                if (concentration >= 0.0001 && concentration <= 0.001)
                    return GetValue(parameter, 32, 6, 16);
                if (concentration > 0.001 && concentration <= 0.005)
                    return GetValue(parameter, 27, 5, 14);
                if (concentration > 0.005 && concentration <= 0.01)
                    return GetValue(parameter, 22, 4, 11);
                if (concentration > 0.01 && concentration <= 0.05)
                    return GetValue(parameter, 12, 3, 6);
                // A sulphur concentration below 0.0001 or above 0.05 yields NaN for every
                // parameter.
                return double.NaN;
            }

            // Here the setter values are returned. If no setter ran, Accuracy is NaN from the
            // constructor, while Br and R are 0.
            return GetValue(parameter, Accuracy, Br, R);
        }

        public double GetAccuracy(double concentration)
        {
            return GetParameter(ReferenceParameter.Accuracy, concentration);
        }

        public double GetBr(double concentration)
        {
            return GetParameter(ReferenceParameter.Br, concentration);
        }

        public double GetR(double concentration)
        {
            return GetParameter(ReferenceParameter.R, concentration);
        }

        #endregion

        #region методы работы с компонентом

        /// <summary>
        /// Compares the chromatogram component's TypeFunction with the one this entry expects, such
        /// as Area or Height.
        /// </summary>
        public bool IsTrueFunction(RennodexInjection.Component component)
        {
            return this.IsTrueFunction(component.TypeFunction);
        }

        public bool IsTrueFunction(TypeFunction typeFunction)
        {
            return TypeFunction == typeFunction;
        }

        public bool IsComponentOnMyDetector(RennodexInjection.Component component)
        {
            return IsComponentOnMyDetector(component.DetectorInfo.DetectorType);
        }

        /// <summary>
        /// With AnyDetector false, a detector type matches only if it appears in Detectors.
        /// </summary>
        public bool IsComponentOnMyDetector(RennodexInjection.DetectorType detectorType)
        {
            if (AnyDetector)
                return true;

            foreach (var availableType in Detectors)
            {
                if (availableType == detectorType)
                    return true;
            }
            return false;
        }

        public bool IsConcentrationInRange(double concentration)
        {
            return ConcentrationRange.ValueInRange(concentration);
        }

        #endregion

        #endregion

        #region пропертис

        public Range<double> ConcentrationRange { get; private set; }
        public bool IsTrueRFentaNixComponent { get; set; }

        public RFentaNixComponent SetConcentrationRange(double min, double max)
        {
            ConcentrationRange.SetRange(min, max);
            return this;
        }

        /// <summary>
        /// A null array leaves the current detectors untouched; otherwise the list is replaced.
        /// AnyDetector turns true only when TCD12 is among the given types, so passing TCD1 and
        /// TCD2 limits the component to those two.
        /// </summary>
        public RFentaNixComponent SetAvailableDetectors(params RennodexInjection.DetectorType[] detectors)
        {
            if (ReferenceEquals(detectors, null))
                return this;
            Detectors.Clear();
            AnyDetector = false;
            foreach (RennodexInjection.DetectorType detector in detectors)
            {
                Detectors.Add(detector);
                AnyDetector |= detector == RennodexInjection.DetectorType.TCD12;
            }
            return this;
        }

        public RFentaNixComponent SetFunction(TypeFunction typeFunction)
        {
            TypeFunction = typeFunction;
            return this;
        }

        public RFentaNixComponent SetBr(double value)
        {
            Br = value;
            return this;
        }

        public RFentaNixComponent SetR(double value)
        {
            R = value;
            return this;
        }

        public RFentaNixComponent SetAccuracy(double value)
        {
            Accuracy = value;
            return this;
        }

        #endregion

        #endregion

        #region реализация менеджмента

        /// <summary>
        /// A fresh component accepts any detector (TCD12 with AnyDetector true) and counts as a
        /// true component. Its TypeFunction holds the cast value -1 until SetFunction runs.
        /// </summary>
        public RFentaNixComponent(string componentName) : base(componentName)
        {
            ConcentrationRange = new Range<double>();
            IsTrueRFentaNixComponent = true;
            TypeFunction = (TypeFunction)(-1);
            Detectors = new List<RennodexInjection.DetectorType>() { RennodexInjection.DetectorType.TCD12 };
            AnyDetector = true;
            Accuracy = double.NaN;
        }

        /// <summary>
        /// Components marked non-true print only their name with a marker; the others print name,
        /// range and function.
        /// </summary>
        public override string ToString()
        {
            if (!IsTrueRFentaNixComponent)
                return string.Format("{0} - не тру", Name);
            return string.Format("{0} {1} {2}", Name, ConcentrationRange, TypeFunction);
        }

        #endregion

        /// <summary>
        /// Copies a group template's calculation settings onto this component and keeps its own
        /// name and synonyms. Detectors becomes the template's own list object, so a later
        /// SetAvailableDetectors on either side clears and refills the list both of them use.
        /// </summary>
        public void CopyCalcInfo(RFentaNixComponent groupComponent)
        {
            TypeFunction = groupComponent.TypeFunction;
            Detectors = groupComponent.Detectors;
            AnyDetector = groupComponent.AnyDetector;
            ConcentrationRange = groupComponent.ConcentrationRange;
            IsTrueRFentaNixComponent = groupComponent.IsTrueRFentaNixComponent;
            Accuracy = groupComponent.Accuracy;
            Br = groupComponent.Br;
            R = groupComponent.R;
            IsSera = groupComponent.IsSera;
        }

        public bool IsSera { get; private set; }

        /// <summary>
        /// IsSera can only be switched on. It sends the parameter getters to the concentration
        /// bands and is copied by CopyCalcInfo.
        /// </summary>
        public RFentaNixComponent SetIsSera()
        {
            IsSera = true;
            return this;
        }
    }
}
