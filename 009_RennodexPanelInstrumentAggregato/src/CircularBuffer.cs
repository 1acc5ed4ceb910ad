namespace Rennodex.Panel.Instrument.Aggregator
{
    /// <summary>
    /// Capacity shared by the circular sample buffers of one element type; the diagnostic channel
    /// writers set it for float samples.
    /// </summary>
    public static class CircularBuffer<T>
    {
        public static int Capacity { get; set; }
    }
}
