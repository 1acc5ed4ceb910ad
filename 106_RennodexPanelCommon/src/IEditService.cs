/*
 * Edits a titled list of named items whose Value is an untyped object with get and set. Edit
 * returns a bool.
 */
using System.Collections.Generic;

namespace Rennodex.Panel.Common
{
    public interface IEditService
    {
        bool Edit(string editorTitle, IEnumerable<IEditableItem> items);
    }

    public interface IEditableItem
    {
        string Name { get; }
        object Value { get; set; }
        string PostName { get; }
    }
}
