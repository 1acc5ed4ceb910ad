/*
 * Reads and writes the detector's diagnostic report under code 0x2E. Six integer results, for the
 * deuterium lamp, tungsten lamp, FI, filter, shutter and leak checks, pass through the wrapper in
 * that fixed order. Each value is held in a private field and exposed through a property tagged as
 * a measured parameter, and values read back reach the fields through the property setters and
 * SetProperty. Padding up to offset 824 is added only when writing, so a read consumes just the
 * header and the six values.
 */
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Primitives;
using Rennodex.Panel.HPLC.Calnoren.Common;
using Rennodex.Panel.HPLC.Calnoren.Helpers;

namespace Rennodex.Panel.HPLC.Calnoren.PDA
{
    public class DiagnosticPacket : HeaderPacket
    {
        private int _nD2;
        private int _nHalogen;
        private int _nF1;
        private int _nFilter;
        private int _nShutter;
        private int _nLeak;
        private int _nWavelength;

        [ParamsModelPresenter.MeasuredParameter(Alias = "DeuteriumLampDiag")]
        public int DeuteriumLampDiag
        {
            get => _nD2;
            set => SetProperty(ref _nD2, value);
        }

        [ParamsModelPresenter.MeasuredParameter(Alias = "TungstenLampDiag")]
        public int TungstenLampDiag
        {
            get => _nHalogen;
            set => SetProperty(ref _nHalogen, value);
        }

        [ParamsModelPresenter.MeasuredParameter(Alias = "FIDiag")]
        public int FIDiag
        {
            get => _nF1;
            set => SetProperty(ref _nF1, value);
        }

        [ParamsModelPresenter.MeasuredParameter(Alias = "FilterDiag")]
        public int FilterDiag
        {
            get => _nFilter;
            set => SetProperty(ref _nFilter, value);
        }

        [ParamsModelPresenter.MeasuredParameter(Alias = "ShutterDiag")]
        public int ShutterDiag
        {
            get => _nShutter;
            set => SetProperty(ref _nShutter, value);
        }

        [ParamsModelPresenter.MeasuredParameter(Alias = "LeakDiag")]
        public int LeakDiag
        {
            get => _nLeak;
            set => SetProperty(ref _nLeak, value);
        }

        [ParamsModelPresenter.MeasuredParameter(Alias = "WaveDiag")]
        public int WaveDiag
        {
            get => _nWavelength;
            set => SetProperty(ref _nWavelength, value);
        }

        /// <summary>
        /// The six request parameters match the six values that Serialize exchanges.
        /// </summary>
        public DiagnosticPacket()
            : base(0x2E, requestParamsCount: 6, nameof(DiagnosticPacket))
        {
        }

        public override void Serialize(Wrapper wrapper)
        {
            base.Serialize(wrapper);
            // If the header does not carry 0x2E, the body is left untouched and no padding is
            // added.
            if (0x2E != (byte)((IPacket)this).Code)
                return;

            // Assignments go through the properties rather than the fields, so a value that is
            // read passes through SetProperty.
            wrapper.AsSingle(() => DeuteriumLampDiag, v => DeuteriumLampDiag = v);
            wrapper.AsSingle(() => TungstenLampDiag, v => TungstenLampDiag = v);

            wrapper.AsSingle(() => FIDiag, v => FIDiag = v);

            wrapper.AsSingle(() => FilterDiag, v => FilterDiag = v);
            wrapper.AsSingle(() => ShutterDiag, v => ShutterDiag = v);

            wrapper.AsSingle(() => LeakDiag, v => LeakDiag = v);

            // This type test tells writing from reading; on reading no padding is consumed, so the
            // wrapper position stops right after LeakDiag.
            if (wrapper is WriterWrapper)
            {
                var padSize = 824 - wrapper.Position;

                //Заполнение пакета нулями
                wrapper.AsBytes(
                    (int)padSize,
                    () => new byte[padSize],
                    v => { });
            }
        }
    }
}
