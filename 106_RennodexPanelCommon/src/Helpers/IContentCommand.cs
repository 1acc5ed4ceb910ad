/*
 * Command with a string Id and a Name, as passed to IPanelMessages.Commands.
 */
namespace Rennodex.Panel.Common.Helpers
{
    public interface IContentCommand
    {
        string Id { get; }
        string Name { get; }
    }
}
