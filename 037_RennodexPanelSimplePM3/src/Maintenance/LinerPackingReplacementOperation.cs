/*
 * Defines two start-count operations for liner packing replacement, one for each start channel.
 * Both inherit Start1Operation's limit of 100, and the second reuses the first's instruction text.
 */
using System.ComponentModel;
using Rennodex.Panel.SimplePM3.Properties;
using Rennodex.Panel3.Maintenance.Operations;


namespace Rennodex.Panel.SimplePM3.Maintenance
{
    public class LinerPackingReplacementOperation1 : Start1Operation
    {
        public override string Description
        {
            get { return Resources.LinerPackingReplacementOperation1_Description; }
        }
        public override string Instruction
        {
            get { return Resources.LinerPackingReplacementOperation1_Instruction; }
        }
    }

    public class LinerPackingReplacementOperation2 : LinerPackingReplacementOperation1
    {
        public override string Description
        {
            get { return Resources.LinerPackingReplacementOperation2_Description; }
        }

        /// <summary>
        /// Overrides the inherited channel 1, so this operation counts only starts on channel 2.
        /// </summary>
        public override int StartChannel
        {
            get { return 2; }
        }
    }
}
