/*
 * An observable, serializable list of SampleInfo items, adding nothing to the base collection.
 */
using System;
using System.Collections.ObjectModel;

namespace Rennodex.Panel.Periphery.Common
{
    [Serializable]
    public class SampleInfos : ObservableCollection<SampleInfo>
    {
    }
}
