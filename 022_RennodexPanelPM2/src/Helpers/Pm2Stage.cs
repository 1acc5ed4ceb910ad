using Rennodex.Panel.Common.Primitives;

namespace Rennodex.Panel.PM2.Helpers
{
    /// <summary>
    /// Stage code of the state packet.
    /// </summary>
    public enum Pm2Stage : byte
    {
        Null,
    }

    public static class Pm2StageExtension
    {
        /// <summary>
        /// A stage code maps to the instrument stage of the same name; Null and codes without a
        /// name give None.
        /// </summary>
        public static InstrumentStage ToInstrumentStage(this Pm2Stage stage)
        {
            return Enum.IsDefined(typeof(Pm2Stage), stage) && Enum.TryParse(stage.ToString(), out InstrumentStage result)
                ? result
                : InstrumentStage.None;
        }
    }
}
