/*
 * Plain value type grouping a column's start channel, number and name.
 */
namespace Rennodex.Panel.SimplePM3
{
    internal struct Column
    {
        public int StartChannel { get; set; }
        public int Number { get; set; }
        public string Name { get; set; }
    }
}
