using System;

namespace Rennodex.Panel.Common.Helpers
{
    /// <summary>
    /// Named string settings kept with a profile (or with all profiles) and written with it as XML;
    /// an absent key reads as null.
    /// </summary>
    [Serializable]
    public class PanelStorage : SerializableDictionary<string, string>
    {
    }
}
