/*
 * Declares the handler signature for drag-and-drop list events that carry DragDropListEventArgs.
 */
namespace DragDropListBox
{
    public delegate void DragDropListEventHandler(object sender, DragDropListEventArgs e);
}
