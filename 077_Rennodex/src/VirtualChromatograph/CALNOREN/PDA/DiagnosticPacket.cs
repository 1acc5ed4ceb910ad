/*
 * Models the PDA diagnostic frame, code 0x2E, whose payload is a run of int results for the lamps,
 * filter, shutter, leak and other checks. Serialize moves six of them after the header in a fixed
 * order. When reading, the values land in properties marked MeasuredParameter, each published
 * under its alias.
 */
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common.ParamsModelPresenter;
using Rennodex.Panel.HPLC.Calnoren.Common;
using Rennodex.Panel.HPLC.Calnoren.Helpers;

namespace Rennodex.VirtualChromatograph.CALNOREN.PDA
{
    internal class DiagnosticPacket : HeaderPacket
    {
        private int _nD2;
        private int _nHalogen;
        private int _nF1;
        private int _nFilter;
        private int _nShutter;
        private int _nLeak;
        private int _nWavelength;

        /// <summary>
        /// Uses only code 0x2E; dataSize 6 matches the six values Serialize moves.
        /// </summary>
        public DiagnosticPacket() :
            base(code: 0x2E, dataSize: 6,
                id: nameof(DiagnosticPacket))
        {
        }

        /// <summary>
        /// Each Alias repeats its property name, and every setter goes through SetProperty, which
        /// supplies the change notification.
        /// </summary>
        [MeasuredParameter(Alias = "DeuteriumLampDiag")]
        public int DeuteriumLampDiag
        {
            get { return _nD2; }
            set { SetProperty(ref _nD2, value); }
        }

        [MeasuredParameter(Alias = "TungstenLampDiag")]
        public int TungstenLampDiag
        {
            get { return _nHalogen; }
            set { SetProperty(ref _nHalogen, value); }
        }

        [MeasuredParameter(Alias = "FIDiag")]
        public int FIDiag
        {
            get { return _nF1; }
            set { SetProperty(ref _nF1, value); }
        }

        [MeasuredParameter(Alias = "FilterDiag")]
        public int FilterDiag
        {
            get { return _nFilter; }
            set { SetProperty(ref _nFilter, value); }
        }

        [MeasuredParameter(Alias = "ShutterDiag")]
        public int ShutterDiag
        {
            get { return _nShutter; }
            set { SetProperty(ref _nShutter, value); }
        }

        [MeasuredParameter(Alias = "LeakDiag")]
        public int LeakDiag
        {
            get { return _nLeak; }
            set { SetProperty(ref _nLeak, value); }
        }

        [MeasuredParameter(Alias = "WaveDiag")]
        public int WaveDiag
        {
            get { return _nWavelength; }
            set { SetProperty(ref _nWavelength, value); }
        }

        public override void Serialize(Wrapper wrapper)
        {
            base.Serialize(wrapper);
            // Only the low byte of the code is compared; any other code leaves the packet as a
            // header alone.
            var cmd = (byte)((IPacket)this).Code;
            if (0x2E == cmd)
            {
                // Wire order is DeuteriumLampDiag, TungstenLampDiag, FIDiag, FilterDiag,
                // ShutterDiag, LeakDiag, and both directions depend on it.
                wrapper.AsSingle(() => DeuteriumLampDiag, v => DeuteriumLampDiag = v);
                wrapper.AsSingle(() => TungstenLampDiag, v => TungstenLampDiag = v);
                wrapper.AsSingle(() => FIDiag, v => FIDiag = v);
                wrapper.AsSingle(() => FilterDiag, v => FilterDiag = v);
                wrapper.AsSingle(() => ShutterDiag, v => ShutterDiag = v);
                wrapper.AsSingle(() => LeakDiag, v => LeakDiag = v);
                // Padding is written only; a read leaves the trailing pad bytes unconsumed, so the
                // position ends just after LeakDiag.
                if (wrapper is WriterWrapper)
                {
                    var padSize = (int) (FrameSize - wrapper.Position);
                    wrapper.AsBytes(padSize, () => new byte[padSize], v => { });
                }
            }

        }
    }
}
