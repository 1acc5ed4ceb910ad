/*
 * Adds a file name to SupportProjectBase. The first constructor keeps raw passport-field and icon
 * strings to be parsed later; the second supplies a name, a file and a ready brush.
 */
using System.Windows.Media;

namespace Rennodex.Analytic31.CommonClasses
{
    public class SupportProject : SupportProjectBase
    {
        public SupportProject(string passportFieldInfo, string icon)
        {
            _passportFieldsInfo = passportFieldInfo;
            _iconStr = icon;
        }

        public SupportProject(string name, string fileName, Brush icon)
        {
            Name = name;
            FileName = fileName;
            _icon = icon;
        }

        public string FileName { get; set; }
    }
}
