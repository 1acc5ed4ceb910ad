/*
 * WPF application whose constructor calls AboutDialog.Check and shuts the app down with exit code
 * 2 when it returns false.
 */
using Rennodex.Analytic3.UserControls;
using System.Windows;

namespace SysavanPlugin
{
    /// <summary>
    /// Логика взаимодействия для App.xaml
    /// </summary>
    public partial class App : Application
    {
        private App() {
            if (!AboutDialog.Check("Energetic3", null, null)) {
                Current.Shutdown(2);
            }
        }
    }
}
