using System;
using System.Windows.Controls;

namespace Rennodex.LiquidChromatograph
{
    /// <summary>
    /// List of devices the window drags from and drops into.
    /// </summary>
    public class DragDropListBox : ListBox
    {
        /// <summary>
        /// Asks whether an item may be dragged or dropped: the handler sets CanDo.
        /// </summary>
        public class DragDropListEventArgs : EventArgs
        {
            public bool CanDo { get; set; }
        }
    }
}
