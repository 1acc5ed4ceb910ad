/*
 * Describes a named boolean flag with a description that reports changes to its properties.
 */
using System.ComponentModel;

namespace Rennodex.Panel.MSD.Model
{
    internal interface ICanFlag: INotifyPropertyChanged
    {
        string Name { get; set; }
        bool Value { get; set; }
        string Description { get; set; }
    }
}
