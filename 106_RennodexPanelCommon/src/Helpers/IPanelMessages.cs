/*
 * User dialogs offered through one contract: confirmations, messages, item editing, interactions,
 * command choices and cancellable progress.
 */
using System;
using System.Collections.Generic;
using Rennodex.Panel.Common.Services;


namespace Rennodex.Panel.Common.Helpers
{
    public interface IPanelMessages
    {
        /// <summary>
        /// editorControl defaults to null and autoAnswerTime defaults to 0.
        /// </summary>
        void Confirm(string message, string[] messageParams, Action confirmAction, Action notConfirmAction, object editorControl = null, int autoAnswerTime = 0);
        void ShowMessage(string message, string[] messageParams, Action onOk);
        bool Edit(string editorTitle, IEnumerable<IEditableItem> items);
        Interactivity Interaction(Interactivity interactivity);
        void CloseInteraction(Interactivity interactivity);
        void Commands(string title, IContentCommand[] commands, Action<IContentCommand> onCommand);
        /// <summary>
        /// Returns an Action&lt;double&gt; that the caller keeps and calls with progress values.
        /// The cancel action is passed in alongside the message.
        /// </summary>
        Action<double> CancelWithProgress(string message, Action cancel);
    }
}
