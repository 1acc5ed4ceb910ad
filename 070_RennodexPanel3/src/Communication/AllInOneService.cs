/*
 * Implements several panel service interfaces by forwarding to delegate properties that a host
 * replaces with its own UI behaviour. Confirm, both ShowMessage overloads and Edit build an
 * Interactivity request and pass it to Interaction, which returns whatever OnInteraction gives
 * back. They then act on the SelectedCommand and edited Items of that returned object. The
 * progress setters store a value and push it to OnPercents or OnPercentsEx. GetFileName turns
 * base64 text from OnGetFile into a temporary file. Every delegate starts as a no-op, or returns
 * its input unchanged, until a host assigns its own.
 */
using Rennodex.GlobalError.Storage;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Services;
using Rennodex.Panel.ProxyModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Rennodex.Panel3.Communication
{
    class AllInOneService : IPanelMessages, IPopupMessageService, IProgressViewer, IProgressViewerEx, IFirmwareService, IEditService, IFileNameService
    {
        /// <summary>
        /// Backing value for Percents, which is read back without calling any delegate.
        /// </summary>
        double _percents = 0;

        public Action<string, string[], uint> OnPopupMessage { get; set; } = (s, ss, u) => { };
        public Action<string, string[], Action> OnMessage { get; set; } = (string s, string[] ss, Action action) => { };
        /// <summary>
        /// The object this returns is what Confirm, ShowMessage and Edit inspect for
        /// SelectedCommand and edited Items; the default hands back the request itself.
        /// </summary>
        public Func<Interactivity, Interactivity> OnInteraction { get; set;  } = (Interactivity interactivity) => interactivity;

        public Action<Interactivity> OnCloseInterAction { get; set; } = (Interactivity interactivity) => { };

        public Action<double> OnPercents { get; set; } = (d) => { };

        public Action<double, string> OnPercentsEx { get; set; } = (d, s) => { };

        public Func<string, string> OnGetFile { get; set; } = (s => s);

        public void Confirm(string message, string[] messageParams, Action confirmAction, Action notConfirmAction, object editorControl = null, int autoAnswerTime = 0)
        {
            // The GUID is written in "N" format (32 hex digits, no hyphens), so each confirmation
            // request gets its own Id.
            var confirmation = new Interactivity()
            {
                Header = message,
                HeaderParams = messageParams,
                AuditAction = AuditAction.ConfirmationPressed,
                IsReadOnly = true,
                Id = "ConfirmationInteractivity" + Guid.NewGuid().ToString("N"),
            };
            confirmation.Commands = new[] { InteractivityCommand.Yes, InteractivityCommand.No };
            var result = Interaction(confirmation);
            // A null result, or a result with no selected command, runs neither action.
            if (result?.SelectedCommand == null)
                return;

            // Only the No command counts as refusal; Yes or any other selected id runs
            // confirmAction.
            if (result.SelectedCommand.Id != InteractivityCommand.No.Id)
            {
                confirmAction?.Invoke();
            }
            else
            {
                notConfirmAction?.Invoke();
            }
        }

        /// <summary>
        /// Unlike the colour overload, this one goes through Interaction; onOk runs for any
        /// selected command, not only the OK id.
        /// </summary>
        public void ShowMessage(string message, string[] messageParams, Action onOk)
        {
            var infoMessage = new Interactivity();
            infoMessage.Id = "MessageInteractivity";
            infoMessage.IsReadOnly = true;
            infoMessage.Commands = new InteractivityCommand[]
            {
                new InteractivityCommand { Id = "OK", Name = "OK" },
            };
            infoMessage.Header = message;
            infoMessage.HeaderParams = messageParams;

            var result = Interaction(infoMessage);
            if (result?.SelectedCommand != null)
                onOk?.Invoke();
        }

        public bool Edit(string editorTitle, IEnumerable<IEditableItem> items)
        {
            var interactivity = new Interactivity()
            {
                Header = editorTitle,
                Id = "Edit",
                IsReadOnly = false,
                AuditAction = AuditAction.ConfirmationPressed
            };
            interactivity.Commands = new[] { InteractivityCommand.Ok, InteractivityCommand.Cancel };
            // items is enumerated again when results are copied back, so it must yield the same
            // objects both times for the edited values to reach the caller's items.
            foreach (var item in items.ToArray())
                interactivity.Items.Add(EditableItemToInteractivityItem(item));

            var result = Interaction(interactivity);
            // Cancel, a null result or no selection all return false and leave every item
            // unchanged.
            if (result?.SelectedCommand?.Id != InteractivityCommand.Ok.Id)
                return false;

            InteractivityItemToEditableItem(result, items.ToArray());
            return true;
        }
        /// <summary>
        /// Id and Name are both set to the editable item's Name; InteractivityItemToEditableItem
        /// later matches returned items on that Id.
        /// </summary>
        static InteractivityItem EditableItemToInteractivityItem(IEditableItem editable)
        {
            string[] enums = null;
            return new InteractivityItem
            {
                Id = editable.Name,
                Name = editable.Name,
                Value = editable.Value,
                Type = GetValueType(editable.Value, out enums),
                EnumNames = enums,
            };
        }

        /// <summary>
        /// Matches each item to the first returned entry whose Id equals its Name; items with no
        /// match keep their old value. JsonElement values are converted through
        /// JsonElementToValueConverter, and any other value is assigned as returned.
        /// </summary>
        static void InteractivityItemToEditableItem(Interactivity interactivity, IEnumerable<IEditableItem> items)
        {
            foreach (var item in items)
            {
                var other = interactivity.Items.FirstOrDefault(i => i.Id == item.Name);
                if (other == null)
                    continue;

                if (other.Value is JsonElement element)
                {
                    item.Value = JsonElementToValueConverter.GetValue(element);
                }
                else
                {
                    item.Value = other.Value;
                }
            }
        }

        /// <summary>
        /// Returns the CLR short type name, e.g. "Double" for 1.5; an enum reports "Int32" and
        /// outputs its member names, and null gives a null type and null names.
        /// </summary>
        static string GetValueType(object value, out string[] values)
        {
            values = null;
            if (value == null)
                return null;

            var type = value.GetType();
            if (type.IsEnum)
            {
                values = Enum.GetNames(type);
                return "Int32";
            }

            return type.Name;
        }


        public void CloseInteraction(Interactivity interactivity)
        {
            OnCloseInterAction?.Invoke(interactivity);
        }

        /// <summary>
        /// Commands does nothing, and CancelWithProgress returns a callback that ignores the
        /// progress value it is given.
        /// </summary>
        public void Commands(string title, IContentCommand[] commands, Action<IContentCommand> onCommand) { }
        public Action<double> CancelWithProgress(string message, Action cancel)
        {
            return new Action<double>(d => { });
        }
        /// <summary>
        /// Goes straight to OnPopupMessage with the colour; no Interactivity is built and nothing
        /// waits for an answer.
        /// </summary>
        public void ShowMessage(string message, string[] messageParams, uint color = 0xFFFF0000)
        {
            OnPopupMessage?.Invoke(message, messageParams, color);
        }
        /// <summary>
        /// If OnInteraction is null this returns null, which every caller above treats as no
        /// answer.
        /// </summary>
        public Interactivity Interaction(Interactivity interactivity)
        {
            return OnInteraction?.Invoke(interactivity);
        }

        public double Percents
        {
            get { return _percents; }
            // Every assignment raises OnPercents, even when the value is unchanged.
            set { _percents = value; OnPercents?.Invoke(value); }
        }

        /// <summary>
        /// MessageService, FileService and EditService all return this same instance.
        /// </summary>
        public IPopupMessageService MessageService => this;
        public IFileNameService FileService => this;
        public IEditService EditService
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Null or empty text from OnGetFile gives null. Text that is not valid base64 makes
        /// Convert.FromBase64String throw FormatException before any file is written. The temp
        /// directory is created if missing, and a new firmware_&lt;guid&gt;.tmp name is used on
        /// each call. The file is not deleted here, so the caller owns it.
        /// </summary>
        public string GetFileName(string subdir, string title)
        {
            var base64file = OnGetFile.Invoke(title);
            if (string.IsNullOrEmpty(base64file))
                return null;

            var bytes = System.Convert.FromBase64String(base64file);

            Directory.CreateDirectory(StoragePathHelper.Temp);
            string filename = Path.Combine(StoragePathHelper.Temp, $"firmware_{Guid.NewGuid():N}.tmp");
            using (var stream = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
            {
                stream.Write(bytes, 0, bytes.Length);
            }

            return filename;
        }

        double _percentsEx = 0;
        public double PercentsEx
        {
            get { return _percentsEx; }
            set
            {
                _percentsEx = value;
                // Sends the new percentage together with the current TitleEx.
                OnPercentsEx(value, TitleEx);
            }
        }

        string _titleEx;
        public string TitleEx
        {
            get
            {
                return _titleEx;
            }
            set
            {
                _titleEx = value;
                // Changing the title re-sends the current PercentsEx, so each notification carries
                // the latest pair.
                OnPercentsEx(PercentsEx, value);
            }
        }
    }
}
