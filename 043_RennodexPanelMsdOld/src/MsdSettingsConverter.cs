/*
 * Turns stored A4MSD settings into the scanning Method sent to the device. MSDSettingsHelper first
 * builds a DeviceMethod, then ionization, isotherms, segments and their scans are copied into the
 * matching remote types, with minutes and seconds turned into TimeSpan. GetConfigurationParams
 * separately derives configuration flags from the same settings.
 */
using System;
using System.Linq;
using Rennodex.A4MSD.Model.Classes;
using Rennodex.A4MSD.Model.Utils;
using Rennodex.Msd.Communication.Scanning;
using Rennodex.Msd.Communication.Frames;
using Method = Rennodex.Msd.Communication.Scanning.Method;
using RemoteMethodScan = Rennodex.Msd.Communication.Scanning.MethodScan;
using RemoteGasReagent = Rennodex.Msd.Communication.Scanning.GasReagent;
using RemoteMethodSegment = Rennodex.Msd.Communication.Scanning.MethodSegment;
using RemoteCalibrationGas = Rennodex.Msd.Communication.Scanning.CalibrationGas;
using RemoteChemicalIonization = Rennodex.Msd.Communication.Scanning.ChemicalIonization;
using RemoteDirectInputIsotherm = Rennodex.Msd.Communication.Scanning.DirectInputIsotherm;

namespace Rennodex.Panel.MsdOld
{
	static class MsdSettingsConverter
	{
		/// <summary>
		/// Copies one scan field for field; the scan's SettingsId becomes the TuneKey.
		/// </summary>
		private static RemoteMethodScan CreateScan(DeviceScan scan)
		{
			return new RemoteMethodScan
			       	{
			       		Duration = scan.ScanLength,
			       		MinMass = scan.MinMass,
			       		MaxMass = scan.MaxMass,
			       		IsNegativeIons = scan.IsNegativeIons,
			       		IsSim = scan.IsSim,
			       		TuneKey = scan.SettingsId
			       	};
		}

		private static RemoteMethodSegment CreateSegment(DeviceSegment segment)
		{
			// BeginTime is given in minutes, so 1.5 becomes 1 min 30 s; scans keep their order.
			return new RemoteMethodSegment
			{
				BeginTime = TimeSpan.FromMinutes(segment.BeginTime),
				IsCatodeOn = segment.IsCatodeOn,
				EmissionCurrent = segment.EmissionCurrent,
				Gain = segment.Gain,
				Scans = segment.Scans.Select(CreateScan).ToList()
			};
		}

		/// <summary>
		/// The intermediate DeviceMethod is handed back through out, so the caller keeps it
		/// alongside the remote Method.
		/// </summary>
		public static Method CreateMethod(A4MSDSettings settings, MSConfig config, out DeviceMethod a4Method)
		{
			a4Method = MSDSettingsHelper.ToDeviceMethod(settings, config.SessionTime, config.DirectInputPresent, config.ScanConverter);
			// The enum casts here and below go by numeric value, so each pair of enums must keep
			// the same numbering.
			var method = new Method
			       	{
			       		// метод
						IsFastSim = settings.IsFastScan, // режим быстрые сим или скан
			       		AnalyseTime = TimeSpan.FromMinutes(a4Method.AnalysisTime),
			       		IonSourceTemperature = a4Method.IonSourceTemperature,
			       		TransitionLineTemperature = a4Method.TransitionLineTemperature,
			       		CalibrationGas = (RemoteCalibrationGas)a4Method.CalibrationGas
			       	};

			var ionization = a4Method.ChemicalIonization;
			// Without chemical ionization the method keeps its default ChemicalIonization.
			if (ionization != null)
			{
				method.ChemicalIonization = new RemoteChemicalIonization
				{
					GasReagent = (RemoteGasReagent)ionization.GasReagent,
					GasReagentInlet = ionization.GasReagentInlet,
					GasReagentFlow = ionization.GasReagentFlow
				};
			}

			var isotherms = a4Method.DirectInputIsoterms;
			if (isotherms != null)
			{
				foreach (var isotherm in isotherms)
				{
					// Rate and Value are narrowed with no range check, so speeds must fit 0–255
					// and values 0–65535; Time is given in seconds.
					method.DirectInputIsotherms.Add(new RemoteDirectInputIsotherm
					{
						Rate = (byte)isotherm.Speed,
						Value = (ushort)isotherm.Value,
						Time = TimeSpan.FromSeconds(isotherm.Time)
					});
				}
			}

			// Segments has no null check, so ToDeviceMethod must supply a list, even an empty one.
			foreach (var segment in a4Method.Segments)
			{
				method.Segments.Add(CreateSegment(segment));
			}

			return method;
		}

		public static ConfigurationParams GetConfigurationParams(A4MSDSettings settings)
		{
			// Starts with no flags, so any inlet value other than 2 returns the empty set.
			var flags = (ConfigurationParams)0;
			if (settings.GasReagentInlet == 2) // Если выбран ввод метан-этан
			{
				flags |= ConfigurationParams.EthaneMethaneInput;
			}

			return flags;
		}
	}
}
