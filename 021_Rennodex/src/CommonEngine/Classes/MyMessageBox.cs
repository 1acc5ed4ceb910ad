/*
 * Shows an exception as an error message box. The full text is first copied to the clipboard, then
 * shortened and flattened to one line for display. It can optionally add a notice that the
 * application will close. The owner window depends on whether an Application and its main window
 * exist.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace Rennodex.CommonEngine.Classes
{
    [Localizable(false)]
    public class MyMessageBox
    {
        public static void Show(Exception e, bool needInformClose)
        {
            string text = e.ToString();
            // Clipboard failures, such as a clipboard held by another process or a non-STA calling
            // thread, are ignored so the message is still shown.
            try
            {
                Clipboard.SetText(text);
            }
            catch (System.Runtime.InteropServices.ExternalException)
            {
            }
            catch (System.Threading.ThreadStateException)
            {
            }
            // For example, a 1500-character text is cut to 1000 characters plus "...". The
            // clipboard keeps the full text.
            if (text.Length > 1000)
            {
                text = text.Substring(0, 1000) + "...";
            }
            text = text.Replace('\r', ' ');
            text = text.Replace('\n', ' ');

            // The line breaks are appended after flattening, so only the closing notice sits on
            // separate lines.
            if (needInformClose)
                text += "\r\n\r\n\r\n" + "Приложение будет закрыто!";

            // Without an Application object, Common.MainMindow is used as the owner.
            if (Common.IsNull(Application.Current))
            {
                MessageBox.Show(Common.MainMindow, 
                    text, "Дистиляция",
                           MessageBoxButton.OK, 
                           MessageBoxImage.Error, 
                           MessageBoxResult.OK);
                return;
            }
            if(Common.IsNull(Application.Current.MainWindow))
            {
                MessageBox.Show(
                    text, "Дистиляция",
                    MessageBoxButton.OK, 
                    MessageBoxImage.Error, 
                    MessageBoxResult.OK);
                return;
            }
            MessageBox.Show(Application.Current.MainWindow, 
                text, "Дистиляция",
                           MessageBoxButton.OK, 
                           MessageBoxImage.Error, 
                           MessageBoxResult.OK);
        }
    }
}
