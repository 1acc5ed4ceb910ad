/*
 * Pairs an integer key with a second integer value, LastSelectName.
 */
using System.ComponentModel.DataAnnotations;

namespace PlugIn.Connections
{
    public class LastSelect
    {
        public int LastSelectKey { get; set; }
        public int LastSelectName { get; set; }

    }
}
