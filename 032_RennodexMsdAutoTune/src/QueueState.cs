/*
 * Carries what all queue steps share: the instrument, the tune being adjusted, whether the run is
 * interactive, and the noise level measured before the queue began.
 */
using System.Xml.Serialization;
using Rennodex.Msd.Communication;
using Rennodex.Msd.Communication.Frames;
using Rennodex.Msd.Communication.Scanning;

namespace Rennodex.Msd.AutoTune
{
    public class QueueState
    {
        #region Properties

        public Communication.Msd Msd { get; private set; }
        public Tune Tune { get; private set; }
        public bool IsInteractive { get; private set; }

        public int Noise { get; set; }

        #endregion

        #region .ctor

        public QueueState(Communication.Msd msd, Tune tune, bool isInteractive = true)
        {
            Msd = msd;
            Tune = tune;
            IsInteractive = isInteractive;
        }

        /// <summary>
        /// Copies Msd and Noise, and can swap in another tune. IsInteractive is not copied; it goes
        /// back to the default of true.
        /// </summary>
        internal QueueState(QueueState state, Tune? tune = null) : this(state.Msd, tune ?? state.Tune)
        {
            Noise = state.Noise;
        }

        #endregion
    }
}
