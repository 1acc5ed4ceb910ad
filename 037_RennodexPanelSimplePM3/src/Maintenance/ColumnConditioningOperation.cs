/*
 * Defines column conditioning as a time-based maintenance operation with a limit of 30. Its
 * description and instruction text come from the localized resources.
 */
using System.ComponentModel;
using Rennodex.Panel.SimplePM3.Properties;
using Rennodex.Panel3.Maintenance.Operations;


namespace Rennodex.Panel.SimplePM3.Maintenance
{
    public class ColumnConditioningOperation : TimeMaintenanceOperation
    {
        public ColumnConditioningOperation()
        {
            Limit = 30;
        }
        public override string Description
        {
            get { return Resources.ColumnConditioningOperation_Description; }
        }
        public override string Instruction
        {
            get { return Resources.ColumnConditioningOperation_Instruction; }
        }
    }
}
