/*
 * Keeps per-device diagnostics under BinaryLogFolder\<deviceId>. Received and sent traffic goes to
 * text logs in Rx and Tx subfolders, and optionally to raw binary files in Binary. Construction
 * creates the folders, opens the binary files if WriteBinaryLog is set, and queues background
 * deletion of files older than storeDays. A timer raises Aged once the instance is older than
 * _logLifeTime minutes. Close flushes and releases all streams and writers.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Rennodex.Logger;

namespace Rennodex.VirtualChromatograph.Rennodex.Helpers
{
	public class DiagnosticsLog
	{
		/// <summary>
		/// Lifetime in minutes before Aged is raised; 1440 minutes is one day.
		/// </summary>
		private static int _logLifeTime = 1440;

		public const string RxLogExtension = ".rx";
		public const string TxLogExtension = ".tx";

		private const string FileDateFormat = "yyyy-MM-dd HH-mm-ss";

		private static string _logFolder;

		private Stream _rxStream;

		private Stream _txStream;

		private readonly ILogWriter _textRxWriter;
		private readonly ILogWriter _textTxWriter;

		/// <summary>
		/// Read only in the constructor, so it must be set before an instance is created to take
		/// effect for it.
		/// </summary>
		public static bool WriteBinaryLog { get; set; }

		private readonly DateTime _startTime = DateTime.Now;


		private readonly Timer _ageTimer;

		public DiagnosticsLog(string deviceId, int storeDays)
		{
			string root = Path.Combine(BinaryLogFolder, deviceId ?? "");
			string txt = Path.Combine(root, "Rx");
			string logTxt = Path.Combine(root, "Tx");
			Directory.CreateDirectory(txt);
			Directory.CreateDirectory(logTxt);

			_textRxWriter = LogManager.GetLogWriter(txt);
			_textTxWriter = LogManager.GetLogWriter(logTxt);

			string binaryFolder = Path.Combine(root, "Binary");
			// The binary streams exist only if this flag was true here; Tx and Rx write to them.
			if (WriteBinaryLog)
			{
				Directory.CreateDirectory(binaryFolder);
				// Both files share one timestamp base name, for example "2024-01-31 13-05-09.rx"
				// and ".tx". FileMode.Create overwrites a file already created in the same second.
				string fileBase = Path.Combine(binaryFolder, DateTime.Now.ToString(FileDateFormat));
				_rxStream = new FileStream(fileBase + RxLogExtension, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
				_txStream = new FileStream(fileBase + TxLogExtension, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
			}

			// The binary cleanup runs even when no binary log is written. A missing Binary folder
			// makes the enumeration throw inside ClearOldFiles, where it is swallowed.
			ThreadPool.QueueUserWorkItem(s => ClearOldFiles(binaryFolder, storeDays));
			ClearOldDiagnostics(txt, storeDays);
			ClearOldDiagnostics(logTxt, storeDays);

			_ageTimer = new Timer(CheckLogAge);
			// First check runs at once, then every 10 seconds.
			_ageTimer.Change(0, 10*1000);
		}

		private void CheckLogAge(object state)
		{
			// Once more than _logLifeTime minutes have passed, Aged is raised and the timer is
			// disposed so no further checks run.
			if (Math.Abs((DateTime.Now - _startTime).TotalMinutes) <= _logLifeTime)
				return;
			RaiseAged(this);
			_ageTimer.Dispose();
		}

		private void ClearOldDiagnostics(string folder, int days)
		{
			ThreadPool.QueueUserWorkItem(s =>
				{
					try
					{
						// Sweep runs on the thread pool, and any failure is ignored so cleanup
						// never disrupts logging.
						LogManager.Sweep(folder, false, days);
					}
					catch
					{
					}
				});
		}

		private void ClearOldFiles(string folder, int storeDays)
		{
			try
			{
				foreach (string fileName in Directory.EnumerateFiles(folder))
				{
					// Age in fractional days from the creation time. With storeDays 7, a file
					// created 7.5 days ago is deleted and one created 6.9 days ago is kept. The
					// first failure ends the whole pass silently.
					DateTime cr = File.GetCreationTime(fileName);
					var timeSpan1 = new TimeSpan(cr.Ticks);
					var timeSpan2 = new TimeSpan(DateTime.Now.Ticks);
					if (timeSpan2.TotalDays - timeSpan1.TotalDays > storeDays)
						File.Delete(fileName);
				}
			}
			catch
			{
			}
		}

		public void Close()
		{
			if (_rxStream != null)
			{
				_rxStream.Flush();
				_rxStream.Close();
				_rxStream.Dispose();
				// Nulling the field makes a second Close skip this stream.
				_rxStream = null;
			}
			if (_txStream != null)
			{
				_txStream.Flush();
				_txStream.Close();
				_txStream.Dispose();
				_txStream = null;
			}

			(_textRxWriter as IDisposable)?.Dispose();
			(_textTxWriter as IDisposable)?.Dispose();
		}

		public void Tx(byte[] buffer)
		{
			_txStream.Write(buffer, 0, buffer.Length);
			// Flushing after each write keeps the capture file current for readers, since it is
			// opened with FileShare.Read.
			_txStream.Flush();
		}

		public void Rx(byte[] buffer)
		{
			_rxStream.Write(buffer, 0, buffer.Length);
			_rxStream.Flush();
		}

		public void TextRx(string text)
		{
			_textRxWriter.Info("<<-- {0}", text);
		}

		public void TextTx(string text)
		{
			_textTxWriter.Info("-->> {0}", text);
		}

		/// <summary>
		/// Built lazily as CommonApplicationData\Rennodex\Logs\&lt;entry assembly
		/// name&gt;\DiagnosticLog and then cached.
		/// </summary>
		public static string BinaryLogFolder
		{
			get
			{
				if (string.IsNullOrEmpty(_logFolder))
				{
					string appData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
					_logFolder = Path.Combine(appData, "Rennodex", "Logs",
					                          Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().GetName().CodeBase) ??
					                          "",
					                          "DiagnosticLog");
				}
				return _logFolder;
			}
		}

		public event Action<DiagnosticsLog> Aged;

		protected virtual void RaiseAged(DiagnosticsLog obj)
		{
			// Copying to a local guards against a subscriber leaving between the null check and
			// the call.
			Action<DiagnosticsLog> handler = Aged;
			if (handler != null) handler(obj);
		}
	}
}
