/*
 * Shows an exception as an error message box, after first copying its full text to the clipboard.
 */
using System;
using System.ComponentModel;
using System.Windows;
using CommonEngineEx.Properties;

namespace CommonEngineEx.Classes
{
    [Localizable(false)]
    public class MyMessageBox
    {
        public static void Show(Exception e, bool needInformClose)
        {
            string text = e.ToString();
            // Clipboard failures, such as a clipboard held by another process or a non-STA calling
            // thread, are ignored so the message still appears.
            try
            {
                System.Windows.Clipboard.SetText(text);
            }
            catch (System.Runtime.InteropServices.ExternalException)
            {
            }
            catch (System.Threading.ThreadStateException)
            {
            }
            // The dialog shows at most 1000 characters plus "...", with line breaks turned into
            // spaces, while the clipboard keeps the full text.
            if (text.Length > 1000)
                text = text.Substring(0, 1000) + "...";
            text = text.Replace('\r', ' ');
            text = text.Replace('\n', ' ');
            if (needInformClose)
                text += Resources.MyMessageBox_Show_;
            // The dialog is owned by the main window only when both an application and a main
            // window exist.
            if (Application.Current.IsNull())
                MessageBox.Show(text, Common.Title, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
            else
                if (Application.Current.MainWindow.IsNull())
                    MessageBox.Show(text, Common.Title, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                else
                    MessageBox.Show(Application.Current.MainWindow, text, Common.Title, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);



        }
    }
}
