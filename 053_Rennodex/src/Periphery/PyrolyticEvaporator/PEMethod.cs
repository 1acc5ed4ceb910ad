/*
 * Holds the settings of one evaporator method and raises a change notification for each property
 * through SetProperty, using the matching name constant. PEDevice finds methods by Id and copies
 * values between instances by property name when the UI sends changes. It also reads these
 * properties by reflection to fill mode parameters, so a property name must equal the first
 * segment of the parameter id it feeds. Instances are serialized into master storage and sent to
 * the UI.
 */
using System;
using System.Collections.Generic;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Periphery.PyrolyticEvaporator
{
    [Serializable]
    public class PEMethod : NotifyPropertyChanged
    {
        /// <summary>
        /// Used by methods created without a name; the three defaults in PEDevice set their own
        /// names.
        /// </summary>
        private string _name = "Default method";
        /// <summary>
        /// Each instance gets a fresh GUID as 32 digits without hyphens; stored or UI values
        /// overwrite it through the setter, which keeps PEDevice's Id lookups matching across
        /// saves.
        /// </summary>
        private string _id = Guid.NewGuid().ToString("N");

        public PEMethod() {}

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                RaisePropertyChanged("Name");
            }
        }

        public string Id
        {
            get { return _id; }
            set
            {
                _id = value;
                RaisePropertyChanged("Id");
            }
        }

        /// <summary>
        /// Each constant repeats its property's name and is the name raised in that property's
        /// change notification.
        /// </summary>
        public const string TDIsothermPropertyName = "TDIsotherm";
        private List<double> _tdIsotherm = null;

        /// <summary>
        /// When sent out as a mode parameter, this list is read in groups of three and the second
        /// element of each group is multiplied by 60. It stays null until set.
        /// </summary>
        public List<double> TDIsotherm
        {
            get
            {
                return _tdIsotherm;
            }
            set
            {
                // The field is stored and the change raised through SetProperty, with the constant
                // as the property name.
                if (SetProperty(ref _tdIsotherm, value, TDIsothermPropertyName))
                {
                }
            }
        }

        public const string CoolingDeviceIsothermPropertyName = "CoolingDeviceIsotherm";
        private List<double> _coolingDeviceIsotherm = null;

        /// <summary>
        /// Unlike TDIsotherm, this list is passed to mode parameters unchanged; it is also null
        /// until set.
        /// </summary>
        public List<double> CoolingDeviceIsotherm
        {
            get
            {
                return _coolingDeviceIsotherm;
            }
            set
            {
                if (SetProperty(ref _coolingDeviceIsotherm, value, CoolingDeviceIsothermPropertyName))
                {
                }
            }
        }

        public const string TransferLineHeatingTemperaturePropertyName = "TransferLineHeatingTemperature";
        private double _transferLineHeatingTemperature = 0;

        public double TransferLineHeatingTemperature
        {
            get
            {
                return _transferLineHeatingTemperature;
            }
            set
            {
                if (SetProperty(ref _transferLineHeatingTemperature, value, TransferLineHeatingTemperaturePropertyName))
                {
                }
            }
        }

        public const string TransferLineHeatingTimeOffsetPropertyName = "TransferLineHeatingTimeOffset";
        private double _transferLineHeatingTimeOffset = 0;

        public double TransferLineHeatingTimeOffset
        {
            get
            {
                return _transferLineHeatingTimeOffset;
            }
            set
            {
                if (SetProperty(ref _transferLineHeatingTimeOffset, value, TransferLineHeatingTimeOffsetPropertyName))
                {
                }
            }
        }

        /// <summary>
        /// Mode-parameter lookup and UI copying both use this exact spelling, so the constant,
        /// property and parameter id must keep it.
        /// </summary>
        public const string CollingDeviceCoolingTempPropertyName = "CollingDeviceCoolingTemp";
        private double _collingDeviceCoolingTemp = 0;

        public double CollingDeviceCoolingTemp
        {
            get
            {
                return _collingDeviceCoolingTemp;
            }
            set
            {
                if (SetProperty(ref _collingDeviceCoolingTemp, value, CollingDeviceCoolingTempPropertyName))
                {
                }
            }
        }

        public const string TDAnnealingTemperaturePropertyName = "TDAnnealingTemperature";
        /// <summary>
        /// Like every double in this class, it starts at 0 until storage or the UI supplies a
        /// value.
        /// </summary>
        private double _tdAnnealingTemperature = 0;

        public double TDAnnealingTemperature
        {
            get
            {
                return _tdAnnealingTemperature;
            }
            set
            {
                if (SetProperty(ref _tdAnnealingTemperature, value, TDAnnealingTemperaturePropertyName))
                {
                }
            }
        }

        public const string TDAnnealingTimePropertyName = "TDAnnealingTime";
        private double _tdAnnealingTime = 0;

        public double TDAnnealingTime
        {
            get
            {
                return _tdAnnealingTime;
            }
            set
            {
                if (SetProperty(ref _tdAnnealingTime, value, TDAnnealingTimePropertyName))
                {
                }
            }
        }

        public const string TDModePropertyName = "TDMode";
        private int _tdMode = 0;

        /// <summary>
        /// The three defaults in PEDevice use 0, 1 and 2, one per built-in method.
        /// </summary>
        public int TDMode
        {
            get
            {
                return _tdMode;
            }
            set
            {
                if (SetProperty(ref _tdMode, value, TDModePropertyName))
                {
                }
            }
        }

        public const string TransferLineAnnealingTemperaturePropertyName = "TransferLineAnnealingTemperature";
        private double _transferLineAnnealingTemperature = 0;

        public double TransferLineAnnealingTemperature
        {
            get
            {
                return _transferLineAnnealingTemperature;
            }
            set
            {
                if (SetProperty(ref _transferLineAnnealingTemperature, value, TransferLineAnnealingTemperaturePropertyName))
                {
                }
            }
        }

        public const string TransferLineAnnealingHeatingSpeedPropertyName = "TransferLineAnnealingHeatingSpeed";
        private double _transferLineAnnealingHeatingSpeed = 0;

        public double TransferLineAnnealingHeatingSpeed
        {
            get
            {
                return _transferLineAnnealingHeatingSpeed;
            }
            set
            {
                if (SetProperty(ref _transferLineAnnealingHeatingSpeed, value, TransferLineAnnealingHeatingSpeedPropertyName))
                {
                }
            }
        }

        public const string CoolingDeviceAnnealingTemperaturePropertyName = "CoolingDeviceAnnealingTemperature";
        private double _coolingDeviceAnnealingTemperature = 0;

        public double CoolingDeviceAnnealingTemperature
        {
            get
            {
                return _coolingDeviceAnnealingTemperature;
            }
            set
            {
                if (SetProperty(ref _coolingDeviceAnnealingTemperature, value, CoolingDeviceAnnealingTemperaturePropertyName))
                {
                }
            }
        }

        public const string CoolingDeviceAnnealingHeatingSpeedPropertyName = "CoolingDeviceAnnealingHeatingSpeed";
        private double _coolingDeviceAnnealingHeatingSpeed = 0;

        public double CoolingDeviceAnnealingHeatingSpeed
        {
            get
            {
                return _coolingDeviceAnnealingHeatingSpeed;
            }
            set
            {
                if (SetProperty(ref _coolingDeviceAnnealingHeatingSpeed, value, CoolingDeviceAnnealingHeatingSpeedPropertyName))
                {
                }
            }
        }

        public const string TDAnnealingHeatingSpeedPropertyName = "TDAnnealingHeatingSpeed";
        private double _tdAnnealingHeatingSpeed = 0;

        public double TDAnnealingHeatingSpeed
        {
            get
            {
                return _tdAnnealingHeatingSpeed;
            }
            set
            {
                if (SetProperty(ref _tdAnnealingHeatingSpeed, value, TDAnnealingHeatingSpeedPropertyName))
                {
                }
            }
        }
    }
}
