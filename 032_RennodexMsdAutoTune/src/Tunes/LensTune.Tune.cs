/*
 * Sweeps one lens parameter across its configured range. At each step it sends a one-repeat method
 * with one scan segment per configured mass and records each scan's maximum height under its mass.
 * Each step also draws the graph and writes a peak-info row to a tab-separated log. After the
 * sweep the per-mass curves are normalized and summed. The step with the largest sum is refined
 * with a parabola through its neighbours when it is not at either end, and is then converted back
 * into a voltage for Result.
 */
using Rennodex.Msd.Communication;
using Rennodex.Msd.Communication.Frames;
using Rennodex.Msd.Communication.Helpers;
using Rennodex.Msd.Communication.Scanning;
using Rennodex.Msd.Communication.Web;
using System.Linq;

namespace Rennodex.Msd.AutoTune.Tunes
{
    public partial class LensTune
    {
        protected override void Tune(QueueState state, IEvent web)
        {
            // Clears every piece of per-run state before scanning, so results from an earlier run
            // do not mix with this one.
            Result = null;
            _masses.Clear();
            _voltageIndex2Height.Clear();
            // Creates one LensMass per mass, in the same order as the segments below, so ScanIndex
            // selects the matching LensMass.
            _masses.AddRange(Settings.Masses.Select(mass => new LensMass()));

            var scan = new Scan(
                new Method
                {
                    Segments = Settings.Masses
                        .Select(GetMethodScan)
                        .Select(ms => new MethodSegment
                        {
                            Scans = { ms }
                        })
                        .ToList()
                },
                Settings.ScanRate);
            Log.Instance.Info(new
            {
                Settings.Masses,
                Settings.MinVoltage,
                Settings.MaxVoltage,
                Settings.StepVoltage,
                Settings.ScanRate,
                Scan = scan
            });

            // The writer stays open for the whole sweep and is disposed when the using block ends.
            // The header row has four columns that match the rows written per scan.
            using (var writer = Log.Instance.CreateText(Name, ".tsv"))
            {
                writer.WriteSeparated("Mass").WriteSeparated("Height").WriteSeparated("Width50").WriteSeparated("Width10");

                // Every step appends one height per mass, so after the loop each mass's curve has
                // one entry per voltage step.
                for (var voltage = Settings.MinVoltage; voltage <= Settings.MaxVoltage; voltage += Settings.StepVoltage)
                {
                    // The prefilter offset has no method setting; each step sets its DAC.
                    if (Settings.Type == LensSettingsType.PrefilterOffset)
                    {
                        state.Msd.Connection.SetDac(DacChannel.Prefilter, voltage);
                    }
                    // Sends the step's method with a per-step edit applied, and gets a callback
                    // for each scan built.
                    state.Msd.SendMethodAndScan(
                        scan,
                        state.Tune,
                        state.Noise,
                        writableMethod =>
                        {
                            foreach (var segment in writableMethod.Segments)
                            {
                                // One repeat per step gives one height per mass per voltage.
                                segment.NumRepeats = 1;
                                if (Settings.Type == LensSettingsType.EmissionCurrent)
                                {
                                    // Emission current is set on the segment, while the other
                                    // parameters are set per scan in the switch below.
                                    segment.EmissCurrent = voltage;
                                }
                                foreach (var writableScan in segment.Scans)
                                {
                                    // EmissionCurrent is set per segment above and PrefilterOffset
                                    // before the step's method is sent.
                                    switch (Settings.Type)
                                    {
                                        case LensSettingsType.ElectronsEnergy:
                                            writableScan.ElEnergy = voltage;
                                            break;

                                        case LensSettingsType.ElectronLensVoltage:
                                            writableScan.ElecLens = voltage;
                                            break;

                                        case LensSettingsType.Lens1Voltage:
                                            writableScan.Lens1 = voltage;
                                            break;

                                        case LensSettingsType.Lens2Voltage:
                                            writableScan.Lens2 = voltage;
                                            break;

                                        case LensSettingsType.Lens3Voltage:
                                            writableScan.Lens3 = voltage;
                                            break;
                                    }
                                }
                            }
                        },
                        scanBuilded =>
                        {
                            // Relies on the one-scan-per-segment layout. A ScanIndex beyond the
                            // mass count would fail here.
                            var lensMass = _masses[scanBuilded.ScanIndex];
                            lensMass.ScanBuilded = scanBuilded;
                            // Stores the maximum raw value, not the peak-info height, as this
                            // step's point on the mass's curve.
                            lensMass.VoltageIndex2Height.Add(scanBuilded.Values.Max());
                            lensMass.RaiseVoltage2HeightChanged();

                            var peakInfo = scanBuilded.CalcPeakInfo();
                            // Layout 0 is left free, so mass n is drawn in layout n + 1, with a
                            // colour chosen by scan index.
                            web.UpdateGraph(
                                (uint)(scanBuilded.ScanIndex + 1),
                                false,
                                Render.Intensities(scanBuilded, Color.FromIndex(scanBuilded.ScanIndex)),
                                Render.Info(peakInfo.ToString(), 255u));
                            writer
                                .WriteSeparated(peakInfo.Mass)
                                .WriteSeparated(peakInfo.Height)
                                .WriteSeparated(peakInfo.Width50)
                                .WriteSeparated(peakInfo.Width10);
                        });
                }
            }

            // Builds the normalized sum curve. When no mass has any heights it is empty and the
            // method returns, leaving Result null.
            var sumVoltageIndex2Height = CalcSumVoltageIndex2Height(_masses).ToList();
            if (!sumVoltageIndex2Height.Any())
            {
                return;
            }

            var maxIndex = sumVoltageIndex2Height.IndexOfMax();
            double indexOfMaxHeight = maxIndex;

            // Refines only an interior maximum, where both neighbours exist. A maximum at the
            // first or last step keeps its integer index.
            if ((0 < maxIndex)
                && (maxIndex < sumVoltageIndex2Height.Count - 1))
            {
                indexOfMaxHeight = SolveParabolic3(
                    maxIndex - 1,
                    sumVoltageIndex2Height[maxIndex - 1],
                    maxIndex,
                    sumVoltageIndex2Height[maxIndex],
                    maxIndex + 1,
                    sumVoltageIndex2Height[maxIndex + 1],
                    null);
            }
            // Converts the step index to a voltage. For example, with Lens1Voltage an index of 2
            // gives -40 + 1 × 2 = -38.
            SetProperty(ref _result, Settings.Index2Voltage(indexOfMaxHeight), nameof(Result));
        }
    }
}
