/*
 * Describes one voltage class by its key and name, along with an integer Transformer field and a
 * CoCo2Key whose name matches CoCo2.CoCo2Key.
 */
using System.ComponentModel.DataAnnotations;
using System.Windows.Controls;

namespace PlugIn.Connections
{
    public class VoltageClassDb 
    {        
            public int VoltageClassKey { get; set; }
            public string VoltageClassName { get; set; }
            public int Transformer { get; set; }
            public int CoCo2Key { get; set; }  
    }
}
