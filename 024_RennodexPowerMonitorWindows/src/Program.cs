/*
 * Runs a single instance of the power monitor as a console process. It sets up logging, takes a
 * global named mutex, opens a PowerMonitorServer that is given a factory building a Monitor from
 * settings, and waits for Ctrl+C before closing the server and releasing the mutex.
 */
using System;
using System.Threading;

using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.PowerTools.UpsClients;

namespace Rennodex.PowerMonitor.Windows
{
	internal class Program
	{
		private const String SingleInstanceMutexName = @"Global\Rennodex.PowerMonitor.Windows";

		private static void Main(String[] args)
		{
			// Logging is configured first so later failures, including unhandled exceptions, are
			// recorded.
			EventsLogger.CreateFile = false;
			EventsLogger.AddAuxLogger(new GlobalLogWrapper(10, ""));
			EventsLogger.AddAuxLogger(new ConsoleLogger());
			PanelThreadHelper.ErrorLogger = e => EventsLogger.Error("PanelThreadHelper", e, "{6EBF989F-BC9B-4E87-A2CA-FAF7119B9E57}");
			AppDomain.CurrentDomain.UnhandledException += (sender, e) => EventsLogger.Error("Main", e.ExceptionObject as Exception, "{03C1C804-0F55-4E33-BE8E-122E392F30E9}");
			try
			{
				Boolean created;
				// The mutex is requested as initially owned; created is false when another process
				// already holds the name, and this one exits.
				using (var singleInstance = new Mutex(true, SingleInstanceMutexName, out created))
				{
					if (!created)
					{
						EventsLogger.Info("Main", "Монитор питания уже запущен");
						return;
					}
					var exitEvent = new ManualResetEvent(false);
					Console.CancelKeyPress += (sender, e) =>
					                          {
						                          // Cancelling the default termination lets Close and
						                          // ReleaseMutex run after the wait ends.
						                          e.Cancel = true;
						                          exitEvent.Set();
					                          };
					var monitor = new PowerMonitorServer(s => new Monitor(s));
					monitor.Open();
					exitEvent.WaitOne();
					monitor.Close();
					// Released while still inside the using block, before the mutex is disposed.
					singleInstance.ReleaseMutex();
				}
			}
			catch (Exception e)
			{
				EventsLogger.Error("Main", e, "{01A47E0C-9605-43A9-89CB-4B864CCDF9A0}");
			}
		}
	}
}
