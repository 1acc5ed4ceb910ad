using System;
using System.Collections.ObjectModel;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.Common.Services
{
    /// <summary>
    /// A dialog the panel shows to the user: a header, items to see or edit and the commands to
    /// answer with. The answer comes back in SelectedCommand and the item values.
    /// </summary>
    [Serializable]
    public class Interactivity : NotifyPropertyChanged
    {
        private string _id;
        private string _header;
        private string[] _headerParams;
        private bool _isReadOnly;
        private AuditAction _auditAction;
        private InteractivityCommand[] _commands;
        private InteractivityCommand _selectedCommand;

        public string Id
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }

        public string Header
        {
            get => _header;
            set => SetProperty(ref _header, value);
        }

        /// <summary>
        /// Values put into the header text.
        /// </summary>
        public string[] HeaderParams
        {
            get => _headerParams;
            set => SetProperty(ref _headerParams, value);
        }

        public bool IsReadOnly
        {
            get => _isReadOnly;
            set => SetProperty(ref _isReadOnly, value);
        }

        /// <summary>
        /// What the audit log records for the answer.
        /// </summary>
        public AuditAction AuditAction
        {
            get => _auditAction;
            set => SetProperty(ref _auditAction, value);
        }

        public ObservableCollection<InteractivityItem> Items { get; set; } = new ObservableCollection<InteractivityItem>();

        public InteractivityCommand[] Commands
        {
            get => _commands;
            set => SetProperty(ref _commands, value);
        }

        /// <summary>
        /// The command the user answered with; null while unanswered.
        /// </summary>
        public InteractivityCommand SelectedCommand
        {
            get => _selectedCommand;
            set => SetProperty(ref _selectedCommand, value);
        }
    }

    /// <summary>
    /// One value shown in an interactivity; Type names its value type, EnumNames the names of an
    /// enum value.
    /// </summary>
    [Serializable]
    public class InteractivityItem : NotifyPropertyChanged
    {
        private string _id;
        private string _name;
        private string _type;
        private object _value;
        private string[] _enumNames;

        public string Id
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public string Type
        {
            get => _type;
            set => SetProperty(ref _type, value);
        }

        public object Value
        {
            get => _value;
            set => SetProperty(ref _value, value);
        }

        public string[] EnumNames
        {
            get => _enumNames;
            set => SetProperty(ref _enumNames, value);
        }
    }

    /// <summary>
    /// An answer button of an interactivity.
    /// </summary>
    [Serializable]
    public class InteractivityCommand
    {
        public static readonly InteractivityCommand Yes = new InteractivityCommand { Id = nameof(Yes), Name = nameof(Yes) };
        public static readonly InteractivityCommand No = new InteractivityCommand { Id = nameof(No), Name = nameof(No) };
        public static readonly InteractivityCommand Ok = new InteractivityCommand { Id = "OK", Name = "OK" };
        public static readonly InteractivityCommand Cancel = new InteractivityCommand { Id = nameof(Cancel), Name = nameof(Cancel) };

        public string Id { get; set; }

        public string Name { get; set; }
    }

    /// <summary>
    /// Audit record kinds for answers to interactivities.
    /// </summary>
    public enum AuditAction
    {
        Unknown,
        ConfirmationPressed,
        ProcessStarted,
        CommandExecutedInteractivityReadOnly
    }
}
