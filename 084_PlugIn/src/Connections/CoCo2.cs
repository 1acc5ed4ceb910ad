/*
 * Pairs a key with a lower and an upper double bound; VoltageClassDb points at one of these
 * through its CoCo2Key field.
 */
using System.ComponentModel.DataAnnotations;
using System.Windows.Controls;

namespace PlugIn.Connections
{
    public class CoCo2 
    {
        public int CoCo2Key { get; set; }           
        public double CoCo2Min { get; set; }
        public double CoCo2Max { get; set; }
    }
}
