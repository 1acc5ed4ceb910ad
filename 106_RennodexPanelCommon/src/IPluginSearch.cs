/*
 * Runs a search and reports found connections through the callback.
 */
using System;

namespace Rennodex.Panel.Common
{
    public interface IPluginSearch
    {
        void Search(Action<ConnectionParameters> findedAction);
    }    
}
