using Rennodex.A4MSD.Model.Classes;
using Rennodex.Panel.MSD;

namespace Rennodex.Panel.MsdOld.Helpers
{
    internal static class MsdSettingsConverter
    {
        /// <summary>
        /// Only the two temperatures are copied into settings. Analysis time and gas flow are not
        /// mapped back in this direction.
        /// </summary>
        public static A4MSDSettings ToA4MsdSettings (this MethodPacket methodPacket, A4MSDSettings settings)
        {
            // Температура соединительной линии
            settings.TransferLineTemp = methodPacket.TransferLineTemperature;

            // Температура источника ионов (ионизационной камеры)
            settings.IonSourceTemp = methodPacket.IonSourceTemperature;

            return settings;
        }

        public static void ToMethodPacket (this A4MSDSettings settings, MethodPacket packet)
        {
            // Температура источника ионов (ионизационной камеры)
            packet.IonSourceTemperature = settings.IonSourceTemp;

            // Температура соединительной линии
            packet.TransferLineTemperature = settings.TransferLineTemp;

            // Время анализа
            packet.AnalysisTime10us = (uint)(settings.UserAnalysisLength * 60 * 100000L);

            // Поток газа химической ионизации
            packet.CcGasFlow = settings.GasReagentFlow;
        }
    }
}
