/*
 * Declares the CanParams class in the model namespace; it has no members.
 */
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using NotifyPropertyChanged = Rennodex.Panel.Common.Helpers.NotifyPropertyChanged;

namespace Rennodex.Panel.MSD.Model
{
    class CanParams
    {
    }
}
