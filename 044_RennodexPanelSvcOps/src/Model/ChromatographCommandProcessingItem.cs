/*
 * Runs one chromatograph command, chosen by the Command property, when the operation item
 * executes. DoWork maps each enum value onto a call on the aggregator's engine, or for SaveConfig
 * onto the aggregator itself. It then reports success with a message naming the command.
 */
using System;
using Rennodex.Panel.Common;

namespace Rennodex.Panel.SvcOps.Model
{
	public class ChromatographCommandProcessingItem : SmartOperationItem
	{
		public override string Id => nameof(ChromatographCommandProcessingItem);
		public override string Name => "Команда хроматографа";

		public const string CommandPropertyName = "Command";

		private ChromatographCommand _command;
		public ChromatographCommand Command 
		{
			get => _command;
			set => SetProperty(ref _command, value, CommandPropertyName);
		}

		protected override ProcessingResult DoWork()
		{
			switch (Command)
			{
				// None performs no call but still falls through to the success result.
				case ChromatographCommand.None:
					break;

				case ChromatographCommand.RunMethod:
					Aggregator.AggregatorEngine.RunMethod(0);
					break;

				case ChromatographCommand.StartAnalysis:
					Aggregator.AggregatorEngine.Start(1);
					break;

				case ChromatographCommand.StopAnalysis:
					Aggregator.AggregatorEngine.Stop(1);
					break;

				case ChromatographCommand.Cooling:
					Aggregator.AggregatorEngine.Cooling();
					break;

				case ChromatographCommand.Ignition:
					Aggregator.AggregatorEngine.Ignition();
					break;

				// An aggregator that does not implement IInstrumentSaveConfigSupport is skipped,
				// and the item still reports success.
				case ChromatographCommand.SaveConfig:
					if (Aggregator is IInstrumentSaveConfigSupport saveConfigAggregator)
						saveConfigAggregator.SaveConfigToInstrument();
					break;

				// Enum values outside the listed cases throw instead of returning an error result.
				default:
					throw new ArgumentOutOfRangeException();
			}

			return new ProcessingResult(this, ProcessingStatus.Succided, $"Команда {Command} выполнена.");
		}

		public override SmartOperationItem CreateInstance()
		{
			return new ChromatographCommandProcessingItem();
		}
	}
}
