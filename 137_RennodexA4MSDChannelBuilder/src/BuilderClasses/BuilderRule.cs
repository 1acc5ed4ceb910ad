/*
 * Integer codes for rule kinds, and an abstract base with a rule's id and its type, which only
 * subclasses can set.
 */
namespace Rennodex.A4MSD.ChannelBuilder.BuilderClasses
{
    public static class RuleTypes
    {
        public const int Classic = 1;
        public const int IgnoreSegment = 2;
        public const int China = 3;
    }

    public abstract class BuilderRule
    {
        public int RuleType { get; protected set; }
        public int Id { get; set; }

        protected BuilderRule()
        {
        }
    }
}
