/*
 * Observable list of PEMethod, so bound views see additions, removals and replacements.
 */
using System.Collections.ObjectModel;

namespace Rennodex.Periphery.PyrolyticEvaporator
{
    public class PEMethods : ObservableCollection<PEMethod>
    {

    }
}
