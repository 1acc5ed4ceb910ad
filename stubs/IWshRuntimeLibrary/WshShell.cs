// Stand-in for IWshRuntimeLibrary (Windows Script Host object model, COM): WshShell.CreateShortcut and
// IWshShortcut, as 020's AutoLoadHelper calls them, over the WScript.Shell COM object (late-bound).
using System;

namespace IWshRuntimeLibrary
{
    /// <summary>
    /// The interop IWshShortcut also has Description, Hotkey, WindowStyle, FullName, RelativePath
    /// and Load; this stub's interface gives only these four properties and Save.
    /// </summary>
    public interface IWshShortcut
    {
        string TargetPath { get; set; }

        string IconLocation { get; set; }

        string Arguments { get; set; }

        string WorkingDirectory { get; set; }

        void Save();
    }

    public class WshShell
    {
        private readonly dynamic _shell;

        public WshShell()
        {
            var type = Type.GetTypeFromProgID("WScript.Shell")
                       ?? throw new PlatformNotSupportedException("WScript.Shell is not registered on this system");
            _shell = Activator.CreateInstance(type);
        }

        public object CreateShortcut(string pathLink) => new Shortcut(_shell.CreateShortcut(pathLink));

        private sealed class Shortcut : IWshShortcut
        {
            private readonly dynamic _link;

            public Shortcut(dynamic link)
            {
                _link = link;
            }

            public string TargetPath { get => _link.TargetPath; set => _link.TargetPath = value; }

            public string IconLocation { get => _link.IconLocation; set => _link.IconLocation = value; }

            public string Arguments { get => _link.Arguments; set => _link.Arguments = value; }

            public string WorkingDirectory { get => _link.WorkingDirectory; set => _link.WorkingDirectory = value; }

            public void Save() => _link.Save();
        }
    }
}
