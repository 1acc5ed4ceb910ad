/*
 * Records a scheduler run as it happens in an in-memory Plan. Callers open a sequence, then events
 * within it, then attach chromatogram numbers and messages to the current event. Each such call
 * locks on the writer, so the current sequence and event are read and updated together. Plan
 * changes restart a one-shot timer, so a burst of changes leads to one deferred save call, and
 * messages are also gathered in a writer-wide list.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.Aggregator.Scheduler.Log
{
    public class SchedulerLogWriter : IDisposable
    {
        private readonly string _name;
        private static readonly SynchronizationContext _defaultContext = new SynchronizationContext();
        private readonly Plan _plan;
        private readonly ChangeTracker _changeTracker;
        private readonly Timer _writeTimer;
        private Sequence _currentSequence;
        private Event _currentEvent;
        private readonly string _logFileName;

        private readonly ObservableCollection<SmartMessage> _messages = new ObservableCollection<SmartMessage>();

        public SchedulerLogWriter(string name, string planFile, string connectionName, string samplerName, string instrumentSerial)
        {
            _name = name;
            _plan = new Plan { Name = name, File = planFile, Connection = connectionName, Sampler = samplerName, InstrumentSerial = instrumentSerial };
            // The tracker watches the new plan, and its Changed event drives the delayed save.
            _changeTracker = new ChangeTracker(_plan, null, null, 50);
            _changeTracker.Changed += PlanChanged;
            // The log goes in a subfolder named after the writer, cleaned of characters invalid in
            // file names; the folder is created first if it is missing.
            _logFileName = PathHelper.GetNewLogFileName(CorrectFileName(name));
            string dir = System.IO.Path.GetDirectoryName(_logFileName);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            // A timer built with only a callback stays idle until SavePlan gives it a due time.
            _writeTimer = new Timer(state => SaveSync());
            SaveSync();
        }

        /// <summary>
        /// Strips every invalid file-name character, then trailing spaces; "a/b " becomes "ab".
        /// </summary>
        private static string CorrectFileName(string fileName)
        {
            return Path.GetInvalidFileNameChars().Aggregate(fileName, (current, c) => current.Replace(c.ToString(), string.Empty)).TrimEnd(' ');
        }

        private void SaveSync()
        {
        }

        private void PlanChanged(object sender, EventArgs e)
        {
            SavePlan();
        }

        private void SavePlan()
        {
            // Each call resets the timer to fire once after 100 ms with no period, so changes less
            // than 100 ms apart collapse into one save call.
            _writeTimer.Change(100, 0);
        }

        /// <summary>
        /// Unhooks the tracker first so no change can restart a disposed timer, then disposes the
        /// timer and makes the final save call directly.
        /// </summary>
        public void Dispose()
        {
            _changeTracker.Changed -= PlanChanged;
            _writeTimer.Dispose();
            SaveSync();
        }

        /// <summary>
        /// The new sequence becomes current, and later events go into it until another sequence is
        /// started.
        /// </summary>
        public Sequence NewSequence(string run)
        {
            lock (this)
            {
                _currentSequence = new Sequence
                                      {
                                          Run = run
                                      };
                ProcessSync(() =>
                {
                    _plan.Sequences.Add(_currentSequence);
                });
                return _currentSequence;
            }
        }

        /// <summary>
        /// Requires a started sequence; the new event becomes current and receives chromatograms
        /// and messages from calls that pass no event.
        /// </summary>
        public Event NewEvent()
        {
            lock (this)
            {
                if (_currentSequence == null)
                {
                    throw new Exception("Нет текущей серии");
                }
                _currentEvent = new Event();
                ProcessSync(() =>
                {
                    _currentSequence.Events.Add(_currentEvent);
                });
                return _currentEvent;
            }
        }

        /// <summary>
        /// Uses the given event, or else the current one, and still requires a current sequence.
        /// The number is stored and returned as a string, so 7 gives "7".
        /// </summary>
        public string NewChromatogram(int chromatogram, Event @event = null)
        {
            lock (this)
            {
                var currentEvent = @event ?? _currentEvent;
                if (_currentSequence == null)
                {
                    throw new Exception("Нет текущей серии");
                }
                if (currentEvent == null)
                {
                    throw new Exception("Нет текущего события");
                }
                ProcessSync(() =>
                {
                    currentEvent.Chromatograms.Add(chromatogram.ToString());
                });
                return chromatogram.ToString();
            }
        }

        /// <summary>
        /// The text is formatted before the checks, so a bad format string throws before the
        /// sequence and event are checked. The stored message keeps the formatted text plus each
        /// argument's string form, with null arguments kept as null.
        /// </summary>
        public string NewMessage(string message, params object[] pms)
        {
            lock (this)
            {
                message = string.Format(message, pms);
                if (_currentSequence == null)
                {
                    throw new Exception("Нет текущей серии");
                }
                var currentEvent = _currentEvent;
                if (currentEvent == null)
                {
                    throw new Exception("Нет текущего события");
                }
                var mes = new SmartMessage
                    {
                        Time = DateTime.Now,
                        Value = message,
                        Params = pms.Select(p => p == null ? null : p.ToString()).ToArray()
                    };
                ProcessSync(() =>
                {
                    currentEvent.Messages.Add(mes);
                    _messages.Add(mes);
                });
                return message;
            }
        }

        /// <summary>
        /// Unlike NewMessage, this stores the text unformatted with the arguments beside it as
        /// strings, plus the error flag and source.
        /// </summary>
        public string NewMessageEx(bool isError, string messageOwner, string message, params object[] pms)
        {
            lock (this)
            {
                if (_currentSequence == null)
                {
                    throw new Exception("Нет текущей серии");
                }
                var currentEvent = _currentEvent;
                if (currentEvent == null)
                {
                    throw new Exception("Нет текущего события");
                }
                var mes = new SmartMessage
                          {
                              Time = DateTime.Now,
                              Value = message,
                              Params = pms.Select(p => p == null ? null : p.ToString()).ToArray(),
                              IsError = isError,
                              Source = messageOwner
                          };
                ProcessSync(() =>
                {
                    currentEvent.Messages.Add(mes);
                    _messages.Add(mes);
                });
                return message;
            }
        }

        /// <summary>
        /// Stores the text as given with no arguments, so Params stays null, along with the error
        /// flag and source.
        /// </summary>
        public string NewMessage(string message, bool isError, string messageOwner)
        {
            lock (this)
            {
                if (_currentSequence == null)
                {
                    throw new Exception("Нет текущей серии");
                }
                var currentEvent = _currentEvent;
                if (currentEvent == null)
                {
                    throw new Exception("Нет текущего события");
                }
                var mes = new SmartMessage
                {
                    Time = DateTime.Now,
                    Value = message,
                    IsError = isError,
                    Source = messageOwner
                };
                ProcessSync(() =>
                {
                    currentEvent.Messages.Add(mes);
                    _messages.Add(mes);
                });
                return message;
            }
        }

        public Sequence CurrentSequence => _currentSequence;

        public Event CurrentEvent => _currentEvent;

        public Plan Plan => _plan;

        /// <summary>
        /// Runs the action directly on the calling thread, inside the caller's lock.
        /// </summary>
        private void ProcessSync(Action action)
        {
            action();
        }

        public ObservableCollection<SmartMessage> Messages => _messages;
    }
}
