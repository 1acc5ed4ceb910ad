namespace Rennodex.Panel.Common
{
    /// <summary>
    /// One item of an MSD queue: its position, name and, in progress events, whether it succeeded.
    /// </summary>
    public class MsdQueueEventItem
    {
        public string Name { get; set; }

        public int Number { get; set; }

        public bool Result { get; set; }
    }
}
