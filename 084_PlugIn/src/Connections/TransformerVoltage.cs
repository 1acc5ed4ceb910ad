/*
 * Pairs an integer key with a voltage value held as text.
 */
using System.ComponentModel.DataAnnotations;
using System.Windows.Controls;


namespace PlugIn.Connections
{
    public class TransformerVoltage 
    {
       public int VoltageKey { get; set; }
       public string Voltage { get; set; }
    }
}
