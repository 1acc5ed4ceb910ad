/*
 * Plugin entry point that builds the Device and its Settings and turns the configured work mode
 * into vial information text.
 */
using Rennodex.Panel.Peripheral.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;

namespace Rennodex.Periphery.Autostart
{
    public class Plugin : IPassivePeripheralPlugin
    {
        public const string ID = "Rennodex.Periphery.Autostart";

        public string Id => ID;

        /// <summary>
        /// Returns false for any data.
        /// </summary>
        public bool CheckSupport(byte[] data)
        {
            return false;
        }

        public string Name => Properties.Resources.Plugin_Name;

        /// <summary>
        /// The deviceId is ignored and each call creates a new Device.
        /// </summary>
        public IPeripheralDevice GetPeripheralDevice(IPeripheralCommunication communication, string deviceId)
        {
            return new Device(communication);
        }

        public IPeripheralSettings GetPeripheralSettings(IPeripheralDevice device)
        {
            return new Settings(device);
        }

        public string Icon
        {
            get { return SvgHelper.GetSvg(Properties.Resources.ResourceManager, "icon_svg"); }
        }

        /// <summary>
        /// Input that is not Settings, or a mode other than the two known ones, yields an empty
        /// LocalizableString.
        /// </summary>
        public LocalizableString GetCurrentVialInfo(IPeripheralSettings settings)
        {
            var autoscheduleSettings = settings as Settings;
            if (autoscheduleSettings == null)
            {
                return new LocalizableString();
            }

            if (autoscheduleSettings.InternalSettings.WorkMode == WorkMode.Autostart)
            {
                return new LocalizableString(Properties.Resources.VialInfo_Autostart, Ph.P());
            }

            if (autoscheduleSettings.InternalSettings.WorkMode == WorkMode.StartWaiting)
            {
                return new LocalizableString(Properties.Resources.VialInfo_StartWaiting, Ph.P());
            }

            return new LocalizableString();
        }
    }
}
