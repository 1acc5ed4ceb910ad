/*
 * Edits a settings string and hands the result back through the setter.
 */
using System;

namespace Rennodex.Panel.Common
{
    public interface IInstrumentSettingsEditor
    {
        void SetSettings(string settings, Action<string> settingsSetter);
        string GetSettings();
    }
}
