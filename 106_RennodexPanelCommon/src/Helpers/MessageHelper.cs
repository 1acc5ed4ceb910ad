using System;
using System.Collections.Generic;
using Rennodex.Panel.Common.Services;

namespace Rennodex.Panel.Common.Helpers
{
    /// <summary>
    /// The panel's user messages, for code that has no reference to the program: calls go to the
    /// services the program gives Init. Before Init, messages go nowhere, a dialog gets no
    /// answer (null) and an edit is not accepted.
    /// </summary>
    public static class MessageHelper
    {
        private static IPanelMessages _messages;
        private static IPopupMessageService _popup;

        public static void Init(IPanelMessages messages, IPopupMessageService popup)
        {
            _messages = messages;
            _popup = popup;
        }

        public static void ShowMessage(string message, string[] messageParams = null, Action onOk = null)
        {
            _messages?.ShowMessage(message, messageParams, onOk);
        }

        public static void PopupMessage(string message, string[] messageParams = null, uint color = 0xFFFF0000)
        {
            _popup?.ShowMessage(message, messageParams, color);
        }

        public static void Confirm(string message, string[] messageParams, Action confirmAction, Action notConfirmAction = null, object editorControl = null, int autoAnswerTime = 0)
        {
            _messages?.Confirm(message, messageParams, confirmAction, notConfirmAction, editorControl, autoAnswerTime);
        }

        public static bool Edit(string editorTitle, IEnumerable<IEditableItem> items)
        {
            return _messages?.Edit(editorTitle, items) == true;
        }

        public static Interactivity Interaction(Interactivity interactivity)
        {
            return _messages?.Interaction(interactivity);
        }

        public static void CloseInteraction(Interactivity interactivity)
        {
            _messages?.CloseInteraction(interactivity);
        }

        public static Action<double> CancelWithProgress(string message, Action cancel)
        {
            return _messages?.CancelWithProgress(message, cancel) ?? (progress => { });
        }
    }
}
