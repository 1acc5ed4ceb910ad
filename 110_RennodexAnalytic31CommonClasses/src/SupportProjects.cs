/*
 * Builds the list of support projects on construction, one per subkey of
 * HKEY_LOCAL_MACHINE\Software\Rennodex\Analytic30, reading each subkey's Path, Name,
 * PassportFields and Icon values. A missing root key gives an empty list. A failure on one subkey
 * is logged and only that subkey is skipped. A failure outside the loop is logged with a different
 * flag and keeps whatever was added before it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace Rennodex.Analytic31.CommonClasses
{
    public class SupportProjects
    {
        public List<SupportProject> Projects { get; private set; }

        public SupportProjects()
        {
            // Created before the try block, so Projects is never null, even when the registry read
            // fails.
            Projects = new List<SupportProject>();
            try
            {
                using (var key = Registry.LocalMachine)
                {
                    using (var main = key.OpenSubKey(@"Software\Rennodex\Analytic30"))
                    {
                        if (main != null)
                        {
                            var subkeysNames = main.GetSubKeyNames();

                            if (Common.IsNotNull(subkeysNames))
                            {
                                foreach (var subkeyName in subkeysNames)
                                {
                                    using (var s = main.OpenSubKey(subkeyName))
                                    {
                                        try
                                        {
                                            if (s != null)
                                            {
                                                var path = s.GetValue("Path") as string;
                                                var name = s.GetValue("Name") as string;
                                                // Without a Name value, the last segment of Path is
                                                // used, and the name is null if Path is missing too.
                                                if (string.IsNullOrEmpty(name)) name = Path.GetFileName(path);
                                                Projects.Add(new SupportProject(s.GetValue("PassportFields") as string, s.GetValue("Icon") as string) { Name = name, FileName = path });
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            StaticLog.Log(ex, true);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                StaticLog.Log(ex, false);
            }
        }
    }
}
