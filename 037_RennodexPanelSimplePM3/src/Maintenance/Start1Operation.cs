/*
 * Defines start-count maintenance operations for channels 1 and 2, with text taken from the
 * resources. The manager raises each one when a start on its channel is reported.
 */
using System.ComponentModel;
using Rennodex.Panel.SimplePM3.Properties;
using Rennodex.Panel3.Maintenance.Operations;


namespace Rennodex.Panel.SimplePM3.Maintenance
{
    public class Start1Operation : StartOperation
    {
        public Start1Operation()
        {
            Limit = 100;
        }
        public override string Description
        {
            get { return Resources.Start1Operation_Description; }
        }
        public override string Instruction
        {
            get { return Resources.Start1Operation_Instruction; }
        }

        /// <summary>
        /// Derived classes that do not override this stay on channel 1, as
        /// LinerPackingReplacementOperation1 does.
        /// </summary>
        public override int StartChannel
        {
            get { return 1; }
        }
    }

    /// <summary>
    /// Inherits the limit of 100 and the instruction text, and changes only the description and the
    /// channel.
    /// </summary>
    public class Start2Operation : Start1Operation
    {
        public override string Description
        {
            get { return Resources.Start2Operation_Description; }
        }

        public override int StartChannel
        {
            get { return 2; }
        }
    }
}
