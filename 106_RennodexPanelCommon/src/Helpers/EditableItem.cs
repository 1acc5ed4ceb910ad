using System;
using System.Globalization;

namespace Rennodex.Panel.Common.Helpers
{
    /// <summary>
    /// A named value shown in an edit dialog, read and written through the given delegates; a value
    /// of another type (text, number from the dialog) is converted to T.
    /// </summary>
    public class EditableItem<T> : IEditableItem
    {
        private readonly Func<T> _getter;
        private readonly Action<T> _setter;

        public EditableItem(string name, Func<T> getter, Action<T> setter)
        {
            Name = name;
            _getter = getter;
            _setter = setter;
        }

        public string Name { get; }

        public object Value
        {
            get { return _getter(); }
            set
            {
                _setter(value is T typed ? typed : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture));
            }
        }

        public string PostName => null;
    }
}
