/*
 * Defines the checkup as a time-based maintenance operation. Its limit of 365 is the largest among
 * the manager's time-based defaults, and its text comes from the resources.
 */
using System.ComponentModel;
using Rennodex.Panel.SimplePM3.Properties;
using Rennodex.Panel3.Maintenance.Operations;


namespace Rennodex.Panel.SimplePM3.Maintenance
{
    public class CheckupOperation : TimeMaintenanceOperation
    {
        public CheckupOperation()
        {
            Limit = 365;
        }
        public override string Description
        {
            get { return Resources.CheckupOperation_Description; }
        }
        public override string Instruction
        {
            get { return Resources.CheckupOperation_Instruction; }
        }
    }
}
