/*
 * Models a gas channel bound to a master gas that converts between a flow division ratio and its
 * own program value (Program[0]) using a GasCalculator. It reacts to change events from three
 * sources: the master gas, itself and the column thermostat. RecalcValue derives Program[0] from
 * the calculated flow and FlowDivision, while RecalcDivision derives FlowDivision from Program[0].
 * The _valueRecalculating and _divisionReacalculating flags stop each of these from re-triggering
 * the other through the property events. PressureSplit and SeptumPurge are stored in settings
 * under per-instance keys, and PressureSplit decides whether the "Iso" or the "PressureSplitIso"
 * parameter is registered with the instrument.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Linq;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.PM2.Helpers;

namespace Rennodex.Panel.PM2.Model
{
    internal class SubGas : Gas
    {
        private readonly Gas    _masterGas;
        private          bool _divisionReacalculating;
        private          bool _valueRecalculating;
        private          double   _calculatedFlow;
        private          double   _flowDivisionO;
        private const    string FlowDivisionPropertyName = "FlowDivision";
        internal const   string PressureSplitProperty = "PressureSplit";
        internal const   string SeptumPurgeProperty = "SeptumPurge";

        public SubGas(byte number, Instrument instrument, StatePacket statePacket,
                      MethodPacket methodPacket,
                      AfterBlowingPacket afterBlowingPacket,
                      CoolingPacket coolingPacket, IgnitionPacket ignitionPacket, Column column, TemperatureModule tempModule, Gas masterGas, IrgdCorrectionPacket irgdCorrectionPacket)
        :
            base(number, instrument, statePacket, methodPacket, afterBlowingPacket, coolingPacket, ignitionPacket, column, tempModule, irgdCorrectionPacket)
        {
            _masterGas = masterGas;
            _masterGas.PropertyChanged += MasterGasPropertyChanged;
            PropertyChanged += SelfPropertyChanged;
            // The thermostat is optional; without it the calculator's column temperature is left
            // unset.
            if (Column.Thermostat != null)
            {
                Column.Thermostat.PropertyChanged += ThermostatPropertyChanged;
                //Column.Thermostat.Program[0] это температура в колонке
            }
            // Run once at construction so the instrument's parameter list matches the stored
            // PressureSplit value.
            UpdateIsoParam();
        }

        private void ThermostatPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change to the thermostat program, i.e. the column temperature, affects the
            // division.
            if (e.PropertyName != ProgramPropertyName) return;
            RecalcDivision();
        }

        private void SelfPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Both of these settings feed the Program[0] formula in split mode, so a change to
            // either recomputes the value.
            if (e.PropertyName == SeptumPurgeProperty || e.PropertyName == PressureSplitProperty) RecalcValue();
            if (e.PropertyName != ProgramPropertyName) return;
            RaisePropertyChanged(nameof(ProgramPressureSplit));
            // When RecalcValue raised this event itself, stop here so the value just derived from
            // FlowDivision is not turned back into a new division.
            if (_valueRecalculating) return;
            RecalcDivision();
            _masterGas.FlowDivision = FlowDivision;
        }

        private void MasterGasPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Master changes are ignored unless the master regulator is Step and the column is
            // capillary.
            if (_masterGas == null || (PM2.RegulatorType)_masterGas.RegulatorType != PM2.RegulatorType.Step || (ColumnType)Column.Type != ColumnType.Capillary) return;
            if (e.PropertyName == ProgramPropertyName) RecalcValue();
            // Assigning through the setter also runs RecalcValue, unless a division recalculation
            // is in progress.
            if (e.PropertyName == FlowDivisionPropertyName) FlowDivision = _masterGas.FlowDivision;
            if (e.PropertyName == GasModePropertyName || e.PropertyName == GasTypePropertyName) RecalcDivision();
        }

        [AssignedParameter]
        public double CalculatedFlow
        {
            get => _calculatedFlow;
            set
            {
                _calculatedFlow = value;
                RaisePropertyChanged(nameof(CalculatedFlow));
            }
        }

        [AssignedParameter]
        public override double FlowDivision
        {
            get => _flowDivisionO;
            set
            {
                // Raised under "FlowDivision", the same name MasterGasPropertyChanged matches on
                // the master.
                SetProperty(ref _flowDivisionO, value, FlowDivisionPropertyName);
                // While RecalcDivision is assigning the ratio, skipping RecalcValue avoids
                // recomputing Program[0] from the value it was just derived from.
                if (_divisionReacalculating) return;
                RecalcValue();
            }
        }

        [AssignedParameter]
        public bool PressureSplit
        {
            // Read from settings with a default of false, under the key built by GetSettingName.
            get => _settings.GetValue(GetSettingName(PressureSplitProperty), false);
            set
            {
                _settings.SetValue(GetSettingName(PressureSplitProperty), value);
                RaisePropertyChanged(PressureSplitProperty);
                UpdateIsoParam();
            }
        }

        [AssignedParameter(Alias = "PressureSplitIso")]
        public double ProgramPressureSplit
        {
            // Exposes Program[0] under the "PressureSplitIso" alias; the empty setter means writes
            // through this parameter are discarded.
            get => Program[0];
            // ReSharper disable once ValueParameterNotUsed
            set { }
        }

        private void UpdateIsoParam()
        {
            // If either parameter is not found, the instrument's registration is left unchanged.
            var isoParam = FlatParams.FirstOrDefault(fp => fp.Id.ParamId == "Iso");
            if (isoParam == null) return;
            var splitParam = FlatParams.FirstOrDefault(fp => fp.Id.ParamId == "PressureSplitIso");
            if (splitParam == null) return;
            if (PressureSplit)
            {
                _instrument.RemoveParam(isoParam);
                _instrument.AddParam(splitParam);
            }
            else
            {
                _instrument.AddParam(isoParam);
                _instrument.RemoveParam(splitParam);
            }
        }

        [AssignedParameter]
        public double SeptumPurge
        {
            get => _settings.GetValue(GetSettingName(SeptumPurgeProperty), 0d);
            set
            {
                _settings.SetValue(GetSettingName(SeptumPurgeProperty), value);
                RaisePropertyChanged(SeptumPurgeProperty);
            }
        }

        private void RecalcValue()
        {
            // A zero column length or a missing master leaves CalculatedFlow and Program[0]
            // unchanged.
            if (Math.Abs(Column.Length) < double.Epsilon || _masterGas == null) return;
            var calculator = SetupCalculator();
            _valueRecalculating = true;
            try
            {
                CalculatedFlow = calculator.Flow;
                // Example: flow 1, purge 3, division 50 gives 1 + 3 + 50 = 54; this branch does
                // not round and does not push the ratio to the master.
                if (PressureSplit)
                    Program[0] = CalculatedFlow + SeptumPurge + CalculatedFlow * FlowDivision;
                else
                {
                    // Example: flow 1.2 and division 20 give 24, rounded to 6 decimals with
                    // midpoints away from zero.
                    Program[0] = Math.Round(calculator.Flow * FlowDivision, 6, MidpointRounding.AwayFromZero);
                    _masterGas.FlowDivision = FlowDivision;
                }
                // This reaches SelfPropertyChanged while _valueRecalculating is still true, so
                // only the ProgramPressureSplit notification follows.
                RaisePropertyChanged(ProgramPropertyName);
            }
            finally
            {
                _valueRecalculating = false;
            }
        }

        private void RecalcDivision()
        {
            if (Math.Abs(Column.Length) < double.Epsilon) return;
            var calculator = SetupCalculator();
            _divisionReacalculating = true;
            try
            {
                CalculatedFlow = calculator.Flow;
                // In split mode the ratio is kept and only CalculatedFlow is refreshed; the
                // finally block still clears the flag.
                if (PressureSplit) return;
                // Example: Program[0] 30 and flow 1.5 give 20. A zero flow produces Infinity (or
                // NaN for 0/0), which Math.Round returns unchanged.
                FlowDivision = Math.Round(Program[0] / calculator.Flow, 6, MidpointRounding.AwayFromZero);
                _masterGas.FlowDivision = FlowDivision;
            }
            finally
            {
                _divisionReacalculating = false;
            }
        }

        private GasCalculator SetupCalculator()
        {
            var calculator = new GasCalculator();
            calculator.GasType = (GasType)GasType;
            // The length is scaled by 100, and the diameter is halved to a radius and divided by
            // 10; the column temperature has 273.15 added to convert Celsius to Kelvin.
            calculator.ColumnLength = Column.Length * 100;
            calculator.ColumnRadius = Column.Diameter / 2 / 10;
            if (Column.Thermostat != null) calculator.ColumnTemp = Column.Thermostat.Program[0] + 273.15;

            // The ambient reading is used only when the packet reports vacuum; any value outside
            // 75.975–126.625, which is 101.3 × 0.75 to 101.3 × 1.25, falls back to 101.3.
            var p = RegulatorPacket.Vacuum > 0 ? TempModule.EnvironmentPressure : 101.3;
            if (!IsInRange(p, 75.975, 126.625))
                p = 101.3;

            calculator.EnvironmentPressure = PressureConverter.Convert(p, PressureUnits.psuKPA, PressureUnits.psuDIN);
            // Column pressure: On gives 0, Off gives the ambient value, Enother gives the
            // converted regulator pressure, and any other value gives 1.013e6 without conversion.
            switch ((GasVacuum)Vacuum)
            {
                case GasVacuum.On:
                    calculator.ColumnPressure = 0;
                    break;
                case GasVacuum.Off:
                    calculator.ColumnPressure = calculator.EnvironmentPressure;
                    break;
                case GasVacuum.Enother:
                    calculator.ColumnPressure = PressureConverter.Convert(RegulatorPacket.Pressure, PressureUnits.psuKPA, PressureUnits.psuDIN);
                    break;
                default:
                    calculator.ColumnPressure = 1.013e6;
                    break;
            }
            calculator.SetRatio(FlowDivision);

            // Without a master the calculator returns with only geometry, pressures and ratio set.
            if (_masterGas == null) return calculator;
            // Consumption and Flow both set the flow directly, and Pressure is converted from kPa
            // first. An unknown mode throws out of RecalcValue or RecalcDivision, but their
            // finally blocks still clear the flags.
            switch ((GasMode)_masterGas.GasMode)
            {
                case PM2.GasMode.Consumption:
                    calculator.SetFlow(_masterGas.Program[0]);
                    break;
                case PM2.GasMode.Pressure:
                    calculator.SetPressure(PressureConverter.Convert(_masterGas.Program[0], PressureUnits.psuKPA, PressureUnits.psuDIN));
                    break;
                case PM2.GasMode.Speed:
                    calculator.SetSpeed(_masterGas.Program[0]);
                    break;
                case PM2.GasMode.Flow:
                    calculator.SetFlow(_masterGas.Program[0]);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return calculator;
        }

        /// <summary>
        /// Combines Id, Number and the property name, so each channel number keeps its own stored
        /// settings.
        /// </summary>
        private string GetSettingName(string propertyName) => $"{Id}{Number}{propertyName}";
    }
}
