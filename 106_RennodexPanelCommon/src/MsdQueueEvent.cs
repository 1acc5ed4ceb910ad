namespace Rennodex.Panel.Common
{
    /// <summary>
    /// Stages of a queue.
    /// </summary>
    public enum MsdQueueEventCategory
    {
        Start,
        Processing,
        Finish
    }

    /// <summary>
    /// Immutable: values are set only in the constructor.
    /// </summary>
    public class MsdQueueEvent
    {
        public MsdQueueEvent(MsdQueueEventCategory category, string name)
        {
            Category = category;
            Name = name;
        }

        /// <summary> Категрия события. </summary>
        public MsdQueueEventCategory Category { get; }

        /// <summary> Имя. </summary>
        public string Name { get; }


    }
}
