/*
 * Checks calibration (grading) levels of chromatographic points against the component norms.
 * MIGradLevels groups Components into MI_GradLevel objects by a converted value. MI_GradLevel.Calc
 * computes the repeatability (relative SKO) of volume-normalized areas and the accuracy against a
 * calibration coefficient b. Along the way it groups its points again by uncertainty into
 * MI_UndefinesLevel objects, each checked once against the absolute and relative uncertainty norms
 * of the MIDicComponent. The results come out as bit-flag remarks.
 */
using System.Collections.Generic;
using static Rennodex.IO.ProjectAccess.Injection;
using Rennodex.NaturalGas.Plugins.Base;
using Rennodex.NaturalGas.Plugins.Utils;
using System;

namespace MI_01.Calc
{
    /// <summary>
    /// Levels are formed by the value the converter extracts from each Component.
    /// </summary>
    public class MIGradLevels : BaseLevels<MI_GradLevel, Component>
    {
        public MIGradLevels(Converter<Component, double> converter) : base(converter)
        {
        }
    }

    [Flags]
    public enum GradCheckRemark
    {
        None = 0,
        SKOAboveNorm = 1,
        NotControledComponent = 2,
        Less5PointInGradLevel = 4,
        ConcentrationAboveNorm = 8,
    }

    [Flags]
    public enum GradKoeffRemark
    {
        None = 0,
        KoeffIsNotNorm = 1,
        ConcentrationAboveNorm = 2,
    }

    /// <summary>
    /// One calibration level: Value is the level concentration, Points the measured components at
    /// it.
    /// </summary>
    public class MI_GradLevel : BaseLevel<Component>
    {
        public double SKO { get; private set; }
        public double SKONorm { get; private set; }
        public bool Less5 { get { return CountPoints < 5; } }
        public bool IsConcentrationInRange { get; private set; }
        public double KoeffAccuracyNorm { get; private set; }
        public double KoeffAccuracy { get; private set; }
        public bool IsB_Ok { get; private set; }
        /// <summary>
        /// Mean concentration recovered from the points with coefficient b.
        /// </summary>
        public double Xm { get; private set; }
        /// <summary>
        /// Sub-levels keyed by each point's Uncertainty, filled during Calc.
        /// </summary>
        public BaseLevels<MI_UndefinesLevel, Component> UndefinesLevels { get; private set; }
        public bool HaveStandartSamplesRemark { get; private set; }
        public GradCheckRemark Remark { get; private set; }
        public GradKoeffRemark RemarkKoeff { get; private set; }

        /// <summary>
        /// Call after the points have been added. Remark is assigned here before any later flags
        /// are OR-ed in, so a repeated Calc starts from the concentration status again.
        /// </summary>
        public void Calc( MIDicComponent dicComponent, double b)
        {
            IsConcentrationInRange = dicComponent.ConcentrationRange.ValueInRange(this.Value);            

            if (!dicComponent.IsTrueMIComponent) Remark = GradCheckRemark.NotControledComponent;
            else if (!IsConcentrationInRange)
            {
                Remark = GradCheckRemark.ConcentrationAboveNorm;
                RemarkKoeff = GradKoeffRemark.ConcentrationAboveNorm;
            }

            double KofAsm = double.NaN;
            List<double> Asms = new List<double>(CountPoints);
            double Sum = 0;
            double sumXi = 0;


            foreach ( Component c in Points)
            {
                // Each uncertainty sub-level is checked only on first use, against this level's
                // concentration.
                var levelUndef = UndefinesLevels.Add(c);
                if (!levelUndef.IsChecked)
                    levelUndef.Check(this.Value, dicComponent);

                HaveStandartSamplesRemark |= levelUndef.Remark != StandartSamplesRemark.None;

                // Areas are scaled to the first point's injection volume, e.g. area 100 at volume
                // 2 with a first volume of 1 gives 50.
                if (double.IsNaN(KofAsm))
                    KofAsm = c.Injection.Volume;

                double asm = c.Area * KofAsm / c.Injection.Volume;
                Sum += asm;
                Asms.Add(asm);

                // Recovers each point's concentration as area divided by b times volume; Xm below
                // is their mean.
                sumXi += c.Area / (b * c.Injection.Volume);
            }
            double Avg = Sum / CountPoints;
            Xm = sumXi / CountPoints;
            double sumSKO = 0;
            foreach (double asm in Asms)
                sumSKO += System.Math.Pow(asm - Avg, 2);
            
            // Relative sample standard deviation in percent, e.g. normalized areas 100 and 102
            // give Avg 101, sumSKO 2, SKO = 100/101·√2 ≈ 1.40. Fewer than two points give 0.
            SKO = CountPoints < 2 ? 0 : 100 / Avg * System.Math.Sqrt(sumSKO / (CountPoints - 1));
            SKONorm = dicComponent.GetSKO(Value);

            if (dicComponent.IsTrueMIComponent)
            {
                // Both sides are rounded to two places before comparison, so 1.404 against a norm
                // of 1.40 does not raise the flag.
                if (IsConcentrationInRange && SKO.RoundMd(2) > SKONorm.RoundMd(2))
                    this.Remark |= GradCheckRemark.SKOAboveNorm;

                if (Less5)
                    this.Remark |= GradCheckRemark.Less5PointInGradLevel;
            }

            // Percent deviation of the recovered concentration, e.g. Value 10 and Xm 10.2 give 2.
            this.KoeffAccuracy = 100 * System.Math.Abs(this.Value - Xm) / this.Value;
            KoeffAccuracyNorm = dicComponent.IsTrueMIComponent ? 2 * this.SKONorm : double.NaN;
            // A component without a norm (NaN) always passes.
            IsB_Ok = double.IsNaN(KoeffAccuracyNorm) || this.KoeffAccuracy <= KoeffAccuracyNorm;

            if (dicComponent.IsTrueMIComponent)
                if (IsConcentrationInRange)
                    if (!IsB_Ok)
                        RemarkKoeff |= GradKoeffRemark.KoeffIsNotNorm;
        }

        public MI_GradLevel() : base()
        {
            // Groups points by their stated uncertainty.
            UndefinesLevels = new BaseLevels<MI_UndefinesLevel, Component>(c => c.Uncertainty);
        }        
    }

    [Flags]
    public enum StandartSamplesRemark
    {
        None = 0,
        UndefinesAboveNorm = 1,
        NotControledComponent = 2,
        ConcentrationOutOfNorm = 4,
    }

    /// <summary>
    /// One group of points sharing an uncertainty Value, checked against the component's
    /// uncertainty norms.
    /// </summary>
    public class MI_UndefinesLevel : BaseLevel<Component>
    {
        public bool IsChecked { get; private set; }
        public double MINormUndefinesAbs { get; private set; }
        public double MINormUndefinesRel { get; private set; }
        public StandartSamplesRemark Remark { get; private set; }
        public double RelValue { get; private set; }


        public void Check(  double concentration, MIDicComponent dicComponent)
        {
            this.IsChecked = true;
            MINormUndefinesAbs = double.NaN;
            MINormUndefinesRel = double.NaN;
            // Uncertainty as percent of concentration, e.g. 0.02 at concentration 1 gives 2.
            RelValue = this.Value / concentration * 100;

            if (!dicComponent.IsTrueMIComponent)
            {
                Remark = StandartSamplesRemark.NotControledComponent;
                return;
            }
            MINormUndefinesAbs = dicComponent.GetNormUndefinesAbs(concentration);
            MINormUndefinesRel = dicComponent.GetNormUndefinesRel(concentration);

            // Out of norm only when neither the absolute nor the relative norm applies at this
            // concentration.
            if (double.IsNaN(MINormUndefinesAbs) && double.IsNaN(MINormUndefinesRel))
            {
                Remark = StandartSamplesRemark.ConcentrationOutOfNorm;
                return;
            }

            // A zero or NaN uncertainty adds no further remark.
            if (this.Value.IsZeroOrNanValue()) return;

            // Any comparison with a NaN norm is false, so only the norm that is defined can raise
            // the flag.
            if (Value > MINormUndefinesAbs.Round12() || RelValue.RoundMd(2) > MINormUndefinesRel.Round12())
                Remark |= StandartSamplesRemark.UndefinesAboveNorm;

        }

    }

}
