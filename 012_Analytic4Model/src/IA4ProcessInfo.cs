/*
 * A process entry that extends IIdItem with an optional on flag and untyped settings.
 */
namespace Analytic4.Model
{
    public interface IA4ProcessInfo : IIdItem
    {
        bool? is_on { get; }
        object settings  { get; }
    }
}
