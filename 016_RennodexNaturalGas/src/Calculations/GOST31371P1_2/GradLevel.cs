/*
 * Holds one calibration level of a graduated component: its concentration, the measured responses
 * with their injection volumes, and the injections they came from. The constructor keeps an
 * untouched copy of the responses. It then rescales every response after the first to the first
 * injection's volume by inverting the parent component's base function. If that succeeds, it sorts
 * the responses in ascending order while recording where each one started. CommitNumbers uses that
 * position map to turn indices chosen in sorted order back into original injections and to build
 * the note exposed as Prim.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Rennodex.IO.ProjectAccess;

namespace Rennodex.NaturalGas.Calculations.GOST31371P1_2
{
    public class GradLevel
    {
        public double Concentration { get; private set; }
        public int LevelLen { get; private set; }
        public List<double> Uncertainty { get; private set; }
        /// <summary>
        /// The caller's own array, changed in place: normalized first, then sorted.
        /// </summary>
        public double[] Responces { get; private set; }
        /// <summary>
        /// Copy taken before normalization and sorting, so it keeps the caller's original order and
        /// values.
        /// </summary>
        public double[] ResponcesAsIs { get; private set; }
        public double[] Volumes { get; private set; }
        public Injection[] Injections { get; private set; }
        public bool FromDop { get; private set; }
        /// <summary>
        /// Original (unsorted) indices of the injections picked in CommitNumbers, which also index
        /// Injections.
        /// </summary>
        public int[] EjectNumbersInNativeArray { get; private set; }

        public bool LevelTooSmall { get; internal set; }

        public double Fact { get; internal set; }
        public double Krit { get; internal set; }
        private string _prim;
        public string Prim { get { return _prim; } }
        public int KritRound { get; internal set; }

        /// <summary>
        /// Result of NormalizeResponces: 0 means normalized (or nothing to do), 1 means the
        /// monotony check returned -1, 2 means the inverse function gave no root or more than one
        /// root in the needed area.
        /// </summary>
        public int IsMonotChecked { get; private set; }
        /// <summary>
        /// Maps each sorted position to the response's original index; it is only built when
        /// IsMonotChecked is 0.
        /// </summary>
        readonly int[] _respNumbers;
        private readonly GraduatedComponent _parentComponent;

        public GradLevel(double concentr, List<double> uncertainty, int levelLenght, double[] resps, double[] vols, Injection[] injs, GraduatedComponent parentComponent)
        {
            Concentration = concentr;
            Uncertainty = uncertainty;
            Injections = injs;
            LevelLen = levelLenght;
            _parentComponent = parentComponent;

            // The clone must come before NormalizeResponces, because the assignment below shares
            // the array that normalization overwrites.
            ResponcesAsIs = (double[]) resps.Clone();
            Responces = resps;
            Volumes = vols;

            // On a nonzero result the constructor returns before building _respNumbers or sorting,
            // so Responces may be partly rewritten.
            IsMonotChecked = NormalizeResponces();
            if (IsMonotChecked != 0)
                return;

            _respNumbers = new int[Responces.Length];
            for (int i = 0; i < _respNumbers.Length; i++)
            {
                _respNumbers[i] = i;
            }
            SortLinkedArray();
        }

        private int NormalizeResponces()
        {
            // With no volumes, or with all volumes equal, the responses are already comparable and
            // are left as they are.
            if (Volumes.Length == 0)
                return 0;
            var rFirst = Volumes[0];
            if (Array.TrueForAll(Volumes, delegate(double v) { return v == rFirst; }))
                return 0;
            // The monotony areas are marked lazily, on the first level that needs them, and
            // AreInOneArea is used below to pick roots.
            if (_parentComponent.AreInOneArea == null)
            {
                _parentComponent.MarkMonotonyArea();
            }
            double dBuff = 0.0, rOutOf = 0;
            // sign identifies the monotony area of these responses; every inverted root must fall
            // in that same area.
            int sign = _parentComponent.CheckMonotonyBySourceFunction(Responces, ref dBuff, ref rOutOf);
            if (sign == -1)
                return 1;

            // Index 0 is the reference and stays unchanged; each later response is replaced by the
            // argument at which the function reaches its value scaled to Volumes[0].
            for (int i = 1; i < LevelLen; i++)
            {
                double dResult = _parentComponent.FunctionBySource(Responces[i]);
                // Scaling by Volumes[0]/Volumes[i]: for example, a value of 7 at volume 2 with a
                // reference volume of 1 becomes 3.5.
                dResult = dResult / Volumes[i];
                dResult = dResult * Volumes[0];
                double[] allF = new double[4];
                // A fresh copy on each pass, so that subtracting dResult does not alter the
                // component's stored factors.
                Array.Copy(_parentComponent.BaseComponent.FunctionFactors, allF, allF.Length);
                if (double.IsNaN(allF[BaseFunctionParameters.Free]))
                    allF[BaseFunctionParameters.Free] = 0.0;

                // The inverse is found by solving the function's polynomial with its free term
                // lowered by dResult, set equal to zero.
                allF[BaseFunctionParameters.Free] -= dResult;

                double dRevert;
                switch (_parentComponent.BaseComponent.Function)
                {
                    case Function.Linear:
                    case Function.Pow:
                    case Function.Ln:
                    case Function.Log:
                    case Function.Exp:
                    case Function.Sin:
                        // Solved as a linear equation. For example, with Free 1, A 2 and dResult
                        // 3.5, Free becomes -2.5 and dRevert is 2.5/2 = 1.25.
                        dRevert = -allF[BaseFunctionParameters.Free] / allF[BaseFunctionParameters.A];
                        break;
                    case Function.Quadratic:
                    case Function.Polinomial:
                        // Discriminant, with A as the linear coefficient and B as the square
                        // coefficient.
                        double dD = allF[BaseFunctionParameters.A] * allF[BaseFunctionParameters.A] -
                                    4.0 * allF[BaseFunctionParameters.B] * allF[BaseFunctionParameters.Free];
                        if (dD < 0)
                            return 2;
                        else if (dD == 0)
                            dRevert = -allF[BaseFunctionParameters.A] / (2 * allF[BaseFunctionParameters.B]);
                        else
                        {
                            dD = Math.Sqrt(dD);
                            var testRevert1 = (-allF[BaseFunctionParameters.A] + dD) / (2 * allF[BaseFunctionParameters.B]);
                            var testRevert2 = (-allF[BaseFunctionParameters.A] - dD) / (2 * allF[BaseFunctionParameters.B]);
                            // A root is accepted only when exactly one of the two roots lies in
                            // the area given by sign; two or none return 2.
                            var rIn1 = _parentComponent.AreInOneArea(testRevert1, testRevert1) == sign;
                            var rIn2 = _parentComponent.AreInOneArea(testRevert2, testRevert2) == sign;
                            if (rIn1)
                            {
                                if (rIn2)
                                    return 2;
                                dRevert = testRevert1;
                            }
                            else if (rIn2)
                                dRevert = testRevert2;
                            else
                                return 2;
                        }
                        break;
                    case Function.Cubic:
                    case Function.CubicPolinomial:
                        {
                            int k;
                            // Divides all four coefficients by the one at index 3 to make the
                            // cubic monic; index 3 is divided last, so every earlier coefficient
                            // uses its original value.
                            for (k = 0; k < allF.Length; k++)
                            {
                                allF[k] /= allF[3];
                            }
                            double p = ((allF[BaseFunctionParameters.B] * allF[BaseFunctionParameters.B]) - (3.0 * allF[BaseFunctionParameters.A])) / 9.0;
                            double q = ((2.0 * allF[BaseFunctionParameters.B]) * (allF[BaseFunctionParameters.B] * allF[BaseFunctionParameters.B])
                                - (9.0 * allF[BaseFunctionParameters.B] * allF[BaseFunctionParameters.A]) + (27.0 * allF[BaseFunctionParameters.Free])) / 54.0;
                            var qq = q * q;
                            var qqq = p * p * p;
                            // Three real roots when q² < p³, solved by the trigonometric method;
                            // otherwise one real root, or a repeated one, by Cardano's formula.
                            if (qq < qqq)
                            {
                                if (p < 0)
                                    return 2;
                                else
                                {
                                    var sqrtp = Math.Sqrt(p);
                                    // x is the cosine of three times the angle, so a magnitude
                                    // above 1 has no arccos and is rejected.
                                    var x = q / (p * sqrtp);
                                    if (Math.Abs(x) > 1)
                                        return 2;
                                    var tet = Math.Acos(x) / 3.0;
                                    var x1 = ((-2.0 * (Math.Cos(tet + 0.0) * sqrtp)) - allF[BaseFunctionParameters.B] / 3.0);
                                    var x2 = ((-2.0 * (Math.Cos(tet + 120.0D * Math.PI / 180) * sqrtp)) - allF[BaseFunctionParameters.B] / 3.0);
                                    var x3 = ((-2.0 * (Math.Cos(tet - 120.0D * Math.PI / 180) * sqrtp)) - allF[BaseFunctionParameters.B] / 3.0);
                                    var rIn1 = _parentComponent.AreInOneArea(x1, x1) == sign;
                                    var rIn2 = _parentComponent.AreInOneArea(x2, x2) == sign;
                                    var rIn3 = _parentComponent.AreInOneArea(x3, x3) == sign;
                                    // Exactly one of the three roots must be in the sign area; any
                                    // second match, or none at all, returns 2.
                                    if (rIn1)
                                    {
                                        if (rIn2)
                                            return 2;
                                        if (rIn3)
                                            return 2;
                                        dRevert = x1;
                                    }
                                    else if (rIn2)
                                    {
                                        if (rIn3)
                                            return 2;
                                        dRevert = x2;
                                    }
                                    else if (rIn3)
                                        dRevert = x3;
                                    else
                                        return 2;
                                }
                            }
                            else
                            {
                                // Real cube root carrying the opposite sign of q; B falls back to
                                // 0 when A is 0, to avoid dividing by zero.
                                var A = -Math.Sign(q) * Math.Pow((Math.Abs(q) + Math.Sqrt(qq - qqq)), 1.0D / 3.0D);
                                var B = A != 0 ? p / A : 0;
                                var r1 = (A + B) - allF[BaseFunctionParameters.B] / 3.0;
                                // Equal A and B give a repeated root at -A minus B/3, which is
                                // tested alongside r1.
                                if (A == B)
                                {
                                    var r23 = -A - allF[BaseFunctionParameters.B] / 3.0;
                                    var rIn1 = _parentComponent.AreInOneArea(r1, r1) == sign;
                                    var rIn23 = _parentComponent.AreInOneArea(r23, r23) == sign;
                                    if (rIn1)
                                    {
                                        if (rIn23)
                                            return 2;
                                        dRevert = r1;
                                    }
                                    else if (rIn23)
                                        dRevert = r23;
                                    else
                                        return 2;
                                }
                                else
                                {
                                    var rIn1 = _parentComponent.AreInOneArea(r1, r1) == sign;
                                    if (rIn1)
                                        dRevert = r1;
                                    else
                                        return 2;
                                }
                            }
                            break;
                        }
                    // Any other function kind is inverted with the same linear formula.
                    default:
                        dRevert = -allF[BaseFunctionParameters.Free] / allF[BaseFunctionParameters.A];
                        break;
                }
                Responces[i] = dRevert;
            }
            return 0;
        }

        /// <summary>
        /// сортировка в порядке возрастания
        /// </summary>
        private void SortLinkedArray()
        {
            // Selection sort over the first LevelLen entries, swapping _respNumbers in step. For
            // example, {5,3,4} becomes {3,4,5} with _respNumbers {1,2,0}.
            for (int i = 0; i < LevelLen; i++)
            {
                int k = i;
                for (int j = i + 1; j < LevelLen; j++)
                {
                    if (Responces[j] < Responces[k])
                    {
                        k = j;
                    }
                }
                if (k != i)
                {
                    var r = Responces[k];
                    var r_k = _respNumbers[k];
                    Responces[k] = Responces[i];
                    _respNumbers[k] = _respNumbers[i];
                    Responces[i] = r;
                    _respNumbers[i] = r_k;
                }
            }
        }

        /// <summary>
        /// ejectsNumbers are positions in the sorted Responces. This relies on _respNumbers, which
        /// exists only when the constructor passed normalization.
        /// </summary>
        public void CommitNumbers(int[] ejectsNumbers, bool fromDop)
        {
            EjectNumbersInNativeArray = new int[ejectsNumbers.Length];
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < EjectNumbersInNativeArray.Length; i++)
            {
                // Converts the sorted position to the original index, so that Injections, which
                // was never reordered, is addressed correctly.
                var buff = _respNumbers[ejectsNumbers[i]];
                EjectNumbersInNativeArray[i] = buff;
                // Each entry lists the injection time and the injection, with "<BR>" between
                // entries but not after the last one.
                sb.AppendFormat("{0} №{1}", Injections[buff].InjectionTime, Injections[buff]);
                if( i != EjectNumbersInNativeArray.Length - 1)
                    sb.Append("<BR>");
            }
            FromDop = fromDop;
            // When fromDop is set, an extra line is added to the note after the list.
            if (FromDop)
                sb.Append("<BR>(в сведении к критерию на 1 выброс)");
            _prim = sb.ToString();
        }
    }
    /// <summary>
    /// A named list type for a component's levels; it adds no members.
    /// </summary>
    public class GradLevelList : List<GradLevel>
    {
    }
}
