/*
 * Turns the selected chromatograph command into one call on the instrument that Init attached. It
 * then reports success, including for None and for SaveConfig on instruments that cannot save.
 */
using System;
using Rennodex.Panel.Common;
namespace Rennodex.Panel.Aggregator.Scheduler.Tasks.Events.Model
{
	public class ChromatographCommandProcessingItem : ProcessingItem
	{
		public override string Id => "ChromatographCommandProcessingItem";
		public override string Name => "ChromatographCommandProcessingItem";

		public const string CommandPropertyName = "Command";
		private ChromatographCommand _command;

		public ChromatographCommand Command
		{
			get => _command;
			set => SetProperty(ref _command, value, CommandPropertyName);
		}

		/// <summary>
		/// RunMethod passes 0, while Start and Stop pass 1. Cooling and Ignition use a direct cast,
		/// so an instrument that is not an IGcInstrument raises InvalidCastException here. Values
		/// outside the listed enum members reach the default branch and throw.
		/// </summary>
		protected override ProcessingResult DoWork()
		{
			switch (Command)
			{
				case ChromatographCommand.RunMethod:
					Instrument.RunMethod(0);
					break;
				case ChromatographCommand.StartAnalysis:
					Instrument.Start(1);
					break;
				case ChromatographCommand.StopAnalysis:
					Instrument.Stop(1);
					break;
				case ChromatographCommand.Cooling:
					((IGcInstrument)Instrument).Cooling();
					break;
				case ChromatographCommand.Ignition:
					((IGcInstrument)Instrument).Ignition();
					break;
				case ChromatographCommand.SaveConfig:
					// SaveConfig is skipped without error when the instrument lacks
					// IInstrumentSaveConfigSupport, and the step still returns Succided.
					if (Instrument is IInstrumentSaveConfigSupport i)
						i.SaveConfigToInstrument();
					break;
				case ChromatographCommand.None:
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			return new ProcessingResult(this, ProcessingStatus.Succided, $"Команда {Command} выполнена.");
		}

		public override ProcessingItem CreateInstance()
		{
			return new ChromatographCommandProcessingItem();
		}
	}
}
