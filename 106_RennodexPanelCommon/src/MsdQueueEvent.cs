/*
 * Queue progress for the MSD: an event category, a name and an optional item.
 */
namespace Rennodex.Panel.Common
{
    public enum MsdQueueEventCategory
    {
        Start,
        Processing,
        Finish,
        None,
        ItemProgress,
        Queue,
        /// <summary>
        /// Aliases for Start, Finish and ItemProgress.
        /// </summary>
        Started = Start,
        Ended = Finish,
        Item = ItemProgress
    }

    public class MsdQueueEvent
    {
        /// <summary>
        /// Leaves Name null, since Name is get-only and set only by the other constructor, and
        /// leaves Category at Start (0).
        /// </summary>
        public MsdQueueEvent()
        {
        }

        public MsdQueueEvent(MsdQueueEventCategory category, string name)
        {
            Category = category;
            Name = name;
        }

        /// <summary> Категрия события. </summary>
        public MsdQueueEventCategory Category { get; set; }

        /// <summary> Имя. </summary>
        public string Name { get; }

        public MsdQueueEventItem Item { get; set; }

    }
}
