//=====================================================================================================================

using System;
using System.Collections.Generic;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7.Details;

//=====================================================================================================================

namespace Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7
{
    /// <summary>
    /// Checks the averaged analysis against known concentrations. Only Usual components with a
    /// positive predefined concentration get an Item. Each Item compares the absolute difference
    /// between the measured and predefined values with the expanded uncertainty, evaluated at the
    /// predefined concentration.
    /// </summary>
    public class Correctness :
        CollectionBase<List<Correctness.Item>, Correctness.Item>
    {
        public class Item
        {
            public String Name { get; private set; }
            public String Group { get; private set; }

            public Double AmountMid { get; private set; }
            public Double AmountSpc { get; private set; }
            public Double ExtAbsUncertSpc { get; private set; }
            public Double AmountDeviation
            {
                get { return Math.Abs(AmountMid - AmountSpc); }
            }
            public Boolean IsAccuracyControlUnconformed
            {
                // A NaN uncertainty makes this comparison false, so unbounded components are never
                // flagged. Example: measured 4.98, predefined 5.00, uncertainty 0.015 gives a
                // deviation of 0.02 > 0.015, so the component is flagged.
                get { return AmountDeviation > ExtAbsUncertSpc; }
            }

            //=======================================================================================

            public Item(AnalyseComponent middle)
            {
                Name = middle.Name;
                Group = middle.Group;

                AmountMid = middle.Concentration;
                AmountSpc = middle.ConcentrationPredefined;
                // The uncertainty is evaluated at AmountSpc rather than the measured value, using
                // the detection way reported for this component.
                ExtAbsUncertSpc =
                    AnalyseUncertaintyHelper.IsBounded(middle) ?
                        Reference.Uncertainty.Uncertainty(middle, AnalyseOperations.Detection(middle), AmountSpc) :
                        Double.NaN;
            }
        }

        //=======================================================================================

        public Correctness(Analyse middle)
        {
            impl = new List<Item>();

            // Components with another identity method, or a predefined concentration of zero or
            // below, get no Item.
            foreach (AnalyseComponent item in middle.Components)
                if (item.Identity == IdentityMethod.Usual && item.ConcentrationPredefined > 0.0)
                    impl.Add(new Item(item));
        }
    }
}

//=====================================================================================================================
