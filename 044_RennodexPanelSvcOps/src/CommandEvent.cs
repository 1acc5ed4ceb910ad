/*
 * Runs a single engine command chosen by ChromatorgaphCommand and ends at once, because IsFinished
 * is always true and Work stops polling right after DoWork. Run, start and stop go straight to
 * Aggregator.Engine with fixed arguments. Cooling, ignition and saving the configuration go
 * through ProcessAll to each instrument that has the matching interface. Aggregator must be set
 * before Work, since all six command cases read it.
 */
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Instrument.Aggregator;
using System.Linq;
using System;

namespace Rennodex.Panel.SvcOps
{
    public class CommandEvent: ServiceOperationEvent
    {
        /// <summary>
        /// Holds the command to run; None is a valid value that makes DoWork do nothing.
        /// </summary>
        private ChromatorgaphCommand _chromatorgaphCommand;

        public ChromatorgaphCommand ChromatorgaphCommand
        {
            get
            {
                return _chromatorgaphCommand;
            }
            set
            {
                SetProperty(ref _chromatorgaphCommand, value);
            }
        }

        public override string Description
        {
            get
            {
                return "CommandEvent_Description";
            }
        }

        protected override void DoWork()
        {
            switch (ChromatorgaphCommand)
            {
                case ChromatorgaphCommand.RunMethod:
                    Aggregator.Engine.RunMethod(0);
                    break;
                case ChromatorgaphCommand.StartAnalysis:
                    Aggregator.Engine.Start(1);
                    break;
                case ChromatorgaphCommand.StopAnalysis:
                    Aggregator.Engine.Stop(1);
                    break;
                case ChromatorgaphCommand.Cooling:
                    // Instruments that are not IInstrument2 are passed over; the same filter
                    // serves Ignition below.
                    Aggregator.Engine
                        .Instruments
                        .Select(i => i.Value)
                        .OfType<IInstrument2>()
                        .ProcessAll(i => ((IGcInstrument) i).Cooling());
                    break;
                case ChromatorgaphCommand.Ignition:
                    Aggregator.Engine
                        .Instruments
                        .Select(i => i.Value)
                        .OfType<IInstrument2>()
                        .ProcessAll(i => ((IGcInstrument) i).Ignition());
                    break;
                case ChromatorgaphCommand.SaveConfig:
                    // Only instruments implementing IInstrumentSaveConfigSupport receive the save
                    // request; the others are skipped.
                    Aggregator.Engine
                        .Instruments
                        .Select(i => i.Value)
                        .OfType<IInstrumentSaveConfigSupport>()
                        .ProcessAll(i => i.SaveConfigToInstrument());
                    break;
                case ChromatorgaphCommand.None:
                    break;
                default:
                    // A value outside the listed members throws here, and the exception leaves
                    // Work after its finally block clears IsBusy.
                    throw new ArgumentOutOfRangeException();
            }
        }

        protected override bool IsFinished()
        {
            return true;
        }

        public override ServiceOperationEvent CreateInstance()
        {
            return new CommandEvent();
        }
    }
}
