using System;
using System.Linq;
using Rennodex.Msd.AutoTune;
using Rennodex.Msd.AutoTune.Helpers;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Common.Services;
using Rennodex.Panel.MsdOld.Properties;

namespace Rennodex.Panel.MsdOld.Helpers
{
    /// <summary>
    /// Static state shared by all tuning runs. A new SetupDiagnosticsEvents call replaces the
    /// instrument, header and serial number used by the next progress events.
    /// </summary>
    internal static class MsdDiagnosticsHelper
    {
        private static readonly InteractivityCommand CommandOk     = new InteractivityCommand { Id = "CommandOk",     Name = "OK" };
        private static readonly InteractivityCommand CommandCancel = new InteractivityCommand { Id = "CommandCancel", Name = Resources.MsdDiagnosticsHelper_commandCancel };
        private static readonly InteractivityCommand CommandReport = new InteractivityCommand { Id = "CommandReport", Name = Resources.MsdDiagnosticsHelper_commandReport };

        private static          string               _instrumentSerialNumber;
        private static          string               _header;
        private static          bool                 _isTuneCompleted;
        private static          Instrument           _instrument;

        private static Interactivity _msdDiagnosticInteractivity = new Interactivity();

        public static void SetupDiagnosticsEvents (string header, string instrumentSerialNumber, Instrument instrument)
        {
            _instrument             = instrument;
            _header                 = header;
            _instrumentSerialNumber = instrumentSerialNumber;

            var queueExecutorInstance = QueueExecutor.Instance;

            // Unsubscribing first keeps the handler attached only once when setup is called again.
            queueExecutorInstance.OnProgress -= OnProgress;
            queueExecutorInstance.OnProgress += OnProgress;
        }

        /// <summary>
        /// Sets the final dialog commands. A report link is offered only when tuning finished
        /// without an error, and never on a Raspberry build.
        /// </summary>
        private static void OnClose()
        {
            if (_isTuneCompleted)
            {
                _msdDiagnosticInteractivity.Commands = CommandLine.Raspberry
                    ? new[]
                    {
                        CommandOk
                    }
                    : new[]
                    {
                        CommandOk,
                        CommandReport
                    };
            }
            else
            {
                _msdDiagnosticInteractivity.Items.Add (new InteractivityItem
                {
                    Id = "Error",
                    Name = "There_will_be_no_report_error_detected",
                    Type = "String",
                    Value = ""
                });

                _msdDiagnosticInteractivity.Commands = new[]
                {
                    CommandOk
                };
            }
        }

        private static Interactivity CreateInteractivity (string header)
        {
            return new Interactivity
            {
                Id = "MsdDiagnosticInteractivity",
                IsReadOnly = true,
                Header = header,
                Commands = new[]
                {
                    CommandCancel
                },
                AuditAction = AuditAction.ProcessStarted
            };
        }

        private static void OnProgress (QueueState state, IQueueItem<QueueState> item, int number, QueueItemPhase phase)
        {
            var queueItem = item as QueueItem;

            switch (phase)
            {
                case QueueItemPhase.Begin:
                    _instrument.RaiseQueueProgress (new MsdQueueEvent
                    {
                        Category = MsdQueueEventCategory.Started
                    });

                    // A Begin event with number int.MinValue and no item marks the start of the
                    // whole run. It opens a new dialog and resets the completion flag.
                    if (number == int.MinValue && queueItem == null)
                    {
                        _isTuneCompleted             = true;
                        _msdDiagnosticInteractivity = CreateInteractivity (_header);
                        // The dialog blocks until the user chooses a command, so it runs on a
                        // worker thread rather than the progress thread.
                        PanelThreadHelper.QueueUserWorkItem (() =>
                        {
                            PanelThreadHelper.SetCurrentThreadCulture (null);
                            var id = MessageHelper.Interaction (_msdDiagnosticInteractivity).SelectedCommand;
                            if (id != null && id.Id == CommandCancel.Id)
                            {
                                QueueExecutor.Instance.Cancel();
                            }

                            // The report address keeps only the scheme and host of anl_url and
                            // appends the tuner report path for this serial number.
                            if (id != null && id.Id == CommandReport.Id)
                            {
                                var url = new Uri (CommandLine.anl_url);
                                LinkFollowingHelper.FollowLink($"{url.Scheme}://{url.Host}/n4/reports?dir=tuner/{_instrumentSerialNumber}");
                            }
                        });
                    }
                    else if (queueItem != null)
                    {
                        // The item id is the step number as text, and UpdateItem looks the item up
                        // by that id later.
                        _msdDiagnosticInteractivity.Items.Add (new InteractivityItem
                        {
                            Id = number.ToString() ?? "",
                            Name = queueItem.Name,
                            Type = "String",
                            Value = phase.ToStringEx()
                        });
                    }
                    else
                    {
                        // A Begin event that is neither the run start nor a real item adds nothing
                        // and skips the end-of-run check.
                        return;
                    }

                    break;
                case QueueItemPhase.Done:

                    _instrument.RaiseQueueProgress (new MsdQueueEvent
                    {
                        Category = MsdQueueEventCategory.Queue,
                        Item = new MsdQueueEventItem
                        {
                            Name = queueItem?.Name,
                            Result = true,
                            Number = number
                        }
                    });

                    UpdateItem (number, item as QueueItem, phase);
                    break;
                case QueueItemPhase.Error:

                    _instrument.RaiseQueueProgress (new MsdQueueEvent
                    {
                        Category = MsdQueueEventCategory.Queue,
                        Item = new MsdQueueEventItem
                        {
                            Name = queueItem.Name,
                            Result = false,
                            Number = number
                        }
                    });

                    UpdateItem (number, item as QueueItem, phase);
                    // A single failed step marks the whole run as failed, so no report is offered
                    // and the tune is not saved.
                    _isTuneCompleted = false;
                    break;
                default:
                    throw new ArgumentOutOfRangeException ("Unknown phase", phase, null);
            }

            // Number int.MaxValue marks the last event of the run, whatever its phase.
            if (number == int.MaxValue)
            {
                _instrument.RaiseQueueProgress (new MsdQueueEvent
                {
                    Category = MsdQueueEventCategory.Finish
                });

                OnClose();

                if (_isTuneCompleted)
                {
                    // The tune is saved and then written to flash only after a run with no errors.
                    state.Msd.Tunes.Save (state.Tune, true);
                    state.Msd.Flash.Tune = state.Tune;
                }
            }
        }

	    private static void UpdateItem (int number, QueueItem item, QueueItemPhase phase)
        {
            if (item == null)
            {
                return;
            }

            // Items whose number is not present in the dialog are ignored silently.
            var interactivityItem = _msdDiagnosticInteractivity.Items.FirstOrDefault (i => i.Id == (number.ToString() ?? ""));

            if (interactivityItem == null)
            {
                return;
            }

            interactivityItem.Value = phase.ToStringEx();
        }

        private static string ToStringEx (this QueueItemPhase phase)
        {
            switch (phase)
            {
                case QueueItemPhase.Begin: return Resources.MsdDiagnosticsHelper_Processing;
                case QueueItemPhase.Done: return Resources.MsdDiagnosticsHelper_Success;
                case QueueItemPhase.Error: return Resources.MsdDiagnosticsHelper_Trouble;
                default: throw new ArgumentOutOfRangeException (nameof (phase), phase, null);
            }
        }
    }
}
