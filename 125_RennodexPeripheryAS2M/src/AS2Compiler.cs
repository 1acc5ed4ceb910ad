/*
 * Turns an ordered list of autosampler method stages into one byte program by driving an
 * IASCompiler: Compile walks the active stages, tags each with a stage code through
 * SetCompilerStage and emits the moves for washing, sampling, sample preparation and injection.
 * Wash and sampling stages are also kept as delegates in instance fields, so later steps can
 * replay them: multi-injection stages call the stored sampling delegate inside their cycles, and
 * ExecuteWashStage replays the washes. Shared state (config, common parameters, the stage list,
 * the last stage code) is written at the start of Compile and read by every helper. The
 * CommonParameters stage must come before any sampling or injection stage, because those read its
 * vial and evaporator depths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rennodex.Analytic31.CommonClasses;
using Rennodex.Periphery.ASCommon;
using Rennodex.PeripheryPlugin.Common;
using Rennodex.Periphery.AS2M.Properties;
using Rennodex.Periphery.AS2M;

namespace Rennodex.Periphery.AS2M
{
    /// <summary>
    /// Each Compile call overwrites the instance fields below, so one instance keeps the state of
    /// only the most recent compilation.
    /// </summary>
    public class AS2Compiler<T> where T : IASCompiler
    {
        #region Fields

        /// <summary>
        /// Last stage code sent to the compiler; the rinse-station remapping reads it, and Compile
        /// reads it to decide whether any program was emitted.
        /// </summary>
        CompilerStages _prevStage;

        protected ushort _sampleVial;
        protected ushort _sampleVial2;
        protected CommonParameters _commonParam;
        /// <summary>
        /// The full stage list given to Compile, including inactive stages; lookups such as
        /// GetSamplingStage search it.
        /// </summary>
        protected IEnumerable<Stage> _stages;
        protected AS2Config _config;

        /// <summary>
        /// Replays the first recognised sampling stage for the current sample vial; multi-injection
        /// compilation calls it once per extra injection.
        /// </summary>
        protected Action samplingStage;
        protected Action<ushort> samplingStageWithVial;
        /// <summary>
        /// Wash delegates keep the last compiled stage of each kind, so ExecuteWashStage can emit
        /// those washes again later; only the sample-wash delegate uses its vial argument.
        /// </summary>
        protected Action<ushort> topWashStage;
        protected Action<ushort> solventWashStage;
        protected Action<ushort> sampleWashStage;
        protected Action<ushort> airWashStage;

        #endregion

        #region Commpile

        public virtual byte[] Compile(IEnumerable<Stage> stages, AS2Config config, T compiler, int startChannel,
                                      ushort sampleVial, double? volume = null, ushort sampleVial2 = 0, ushort evaporatorNumber = 0)
        {
            // Only the last stage code and the sampling delegates are cleared here; the wash
            // delegates keep their values from any earlier call.
            _prevStage = CompilerStages.None;
            samplingStage = null;
            samplingStageWithVial = null;

            _sampleVial = sampleVial;
            _sampleVial2 = sampleVial2;
            _config = config;
            _stages = stages;
            // The base sampling stage may be inactive or appear after other stages. When volume is
            // null, the list must contain a SamplingBase, because its Volume is read here.
            var samplingBase = GetSamplingStage();
            var currentVolume = volume ?? samplingBase.Volume;

            compiler.StartSequence();

            foreach (var stage in stages)
            {
                // Inactive stages emit nothing and do not change the stored delegates.
                if (!stage.IsActive) continue;

                // Stages flagged unknown go straight to the overridable hook, ahead of every type
                // test.
                if (stage.IsUnknown)
                {
                    CompileUnknown(compiler, stage, startChannel, sampleVial, sampleVial2, currentVolume, evaporatorNumber);
                }
                else if (stage is CommonParameters)
                {
                    _commonParam = (CommonParameters)stage;
                    CompileCommonParameters(compiler, _commonParam);
                }
                else if (stage is AirWashing)
                {
                    SetCompilerStage(compiler, CompilerStages.AirWashing);
                    // The lambda captures this iteration's stage. It is invoked once now with a
                    // dummy vial, and kept for replay after injection.
                    airWashStage = sVial => CompileAirWashing(compiler, (AirWashing) stage);
                    airWashStage.Invoke(0);
                }
                else if (stage is TopWashing)
                {
                    SetCompilerStage(compiler, CompilerStages.TopWashing);
                    topWashStage = sVial => CompileTopWashing(compiler, (TopWashing) stage);
                    topWashStage.Invoke(0);
                }
                else if (stage is SolventWashing)
                {
                    SetCompilerStage(compiler, CompilerStages.SolventWashing);
                    solventWashStage = sVial => CompileSolventWashing(compiler, (SolventWashing) stage);
                    solventWashStage.Invoke(0);
                }
                else if (stage is SampleWashing)
                {
                    SetCompilerStage(compiler, CompilerStages.SampleWashing);
                    sampleWashStage = sVial => CompileSampleWashing(compiler, (SampleWashing) stage, sVial);
                    // Sample washing is the only wash that runs against the actual sample vial.
                    sampleWashStage.Invoke(sampleVial);
                }
                else if (stage is SamplePreparationStage)
                {
                    SetCompilerStage(compiler, CompilerStages.SamplePreparation);
                    CompileSamplePreparation(compiler, (SamplePreparationStage) stage);
                }
                else if(stage is InjectionBig)
                {
                    SetCompilerStage(compiler, CompilerStages.Injection);
                    if (!CompileInjectionBigEx(compiler, (InjectionBig)stage, startChannel, currentVolume, evaporatorNumber))
                    {
                        CompileInjectionBig(compiler, (InjectionBig)stage, evaporatorNumber, startChannel, currentVolume);
                    }
                }
                else if(stage is Injection)
                {
                    SetCompilerStage(compiler, CompilerStages.Injection);
                    CompileInjection(compiler, (Injection)stage, startChannel, currentVolume, evaporatorNumber);
                }
                else if (samplingStage == null)
                {
                    // The tests run in order and the first match wins. The caller's raw volume,
                    // which may be null, is passed on rather than currentVolume, so each sampler
                    // can fall back to its own stage volume.
                    if (stage is AirSyringeSampling)
                        samplingStageWithVial = sVial => CompileAirSampling(compiler, (AirSyringeSampling) stage, sVial);
                    else if (stage is SamplingSandwichWithSolvent)
                        samplingStageWithVial = sVial => CompileSamplingSandwichWithSolvent(compiler, (SamplingSandwichWithSolvent) stage, sVial, volume);
                    else if (stage is SamplingSandwichWithStandart)
                        samplingStageWithVial = sVial => CompileSamplingSandwichWithStandart(compiler, (SamplingSandwichWithStandart) stage, sVial, volume);
                    else if (stage is SamplingSandwich)
                        samplingStageWithVial = sVial => CompileSamplingSandwich(compiler, (SamplingSandwich) stage, sVial, volume);
                    else if (stage is Sampling)
                        samplingStageWithVial = sVial => CompileSampling(compiler, (Sampling) stage, sVial, volume);

                    // A stage of a type not listed above leaves the delegate null and falls
                    // through to the unknown hook without a stage code.
                    if (samplingStageWithVial == null)
                    {
                        CompileUnknown(compiler, stage, startChannel, sampleVial, sampleVial2, currentVolume, evaporatorNumber);
                    }
                    else
                    {
                        SetCompilerStage(compiler, CompilerStages.Sampling);
                        // Binding the sample vial here gives injection cycles a parameterless way
                        // to draw the next portion of sample.
                        samplingStage = () => samplingStageWithVial(sampleVial);
                        samplingStage();
                    }
                }
                else
                {
                    CompileUnknown(compiler, stage, startChannel, sampleVial, sampleVial2, currentVolume, evaporatorNumber);
                }
            }

            // If no stage ever set a stage code (for example, only common parameters or unknown
            // stages were active), an empty array is returned and Finish is not called.
            return _prevStage == CompilerStages.None ? new byte[0] : compiler.Finish();
        }

        protected void SetCompilerStage(T compiler, CompilerStages stage)
        {
            // Once the last stage code is Injection or any code ordered after it, top, solvent and
            // air washes are re-tagged as rinse-station variants. For example, a TopWashing that
            // follows an injection is sent as TopWashingInRinseStation. Every other code passes
            // through unchanged.
            if (_prevStage >= CompilerStages.Injection)
            {
                switch (stage)
                {
                    case CompilerStages.TopWashing:    stage = CompilerStages.TopWashingInRinseStation;      break;
                    case CompilerStages.SolventWashing: stage = CompilerStages.SolventWashingInRinseStation;   break;
                    case CompilerStages.AirWashing:    stage = CompilerStages.AirWashingInRinseStation;      break;
                }
            }

            _prevStage = stage;
            compiler.SetStage((int) stage);
        }

        /// <summary>
        /// Replays the stored washes in a fixed order (top, solvent, air, sample), whatever their
        /// order in the stage list. Each is tagged with its after-injection code, which the
        /// remapping switch leaves as it is.
        /// </summary>
        protected void ExecuteWashStage(T compiler, ushort vial)
        {
            if (topWashStage != null)
            {
                SetCompilerStage(compiler, CompilerStages.TopWashingAfterInjection);
                topWashStage(vial);
            }

            if (solventWashStage != null)
            {
                SetCompilerStage(compiler, CompilerStages.SolventWashingAfterInjection);
                solventWashStage(vial);
            }

            if (airWashStage != null)
            {
                SetCompilerStage(compiler, CompilerStages.AirWashingAfterInjection);
                airWashStage(vial);
            }

            if (sampleWashStage != null)
            {
                SetCompilerStage(compiler, CompilerStages.SampleWashingAfterInjection);
                sampleWashStage(vial);
            }
        }

        /// <summary>
        /// Extension point for stages the base class does not handle; the base version emits
        /// nothing.
        /// </summary>
        protected virtual void CompileUnknown(T compiler, Stage stage,
            int channelStart, ushort sampleVial, ushort sampleVial2, double sampleVolume, ushort evaporatorNumber = 0)
        {
        }

        protected virtual SamplingBase GetSamplingStage()
        {
            // Returns the first SamplingBase in the list, active or not, or null when there is
            // none.
            return (SamplingBase)_stages.FirstOrDefault(a => a is SamplingBase);
        }

        protected double GetSamplingStageDelay()
        {
            var samplingStage = GetSamplingStage();

            // A missing sampling stage gives a zero delay, so washes then skip the settle wait.
            return (samplingStage != null ? samplingStage.Delay : 0);
        }

        protected virtual ushort GetVialCode(SpecialVials specialVials)
        {
            // Only A, B and C have codes in the base class. Any other value, including D, throws a
            // PeripheryException that carries the value's name.
            switch (specialVials)
            {
                case SpecialVials.A:
                    return 253;

                case SpecialVials.B:
                    return 252;

                case SpecialVials.C:
                    return 251;

                default:
                    throw new PeripheryException(Resources.GetVialCode_UnacceptableVial) {  Parameters = new[] { specialVials.ToString() }};
            }
        }

        protected virtual ushort GetCycleABSCode()
        {
            return 250;
        }

        protected virtual int GetCountInjection()
        {
            // Only an active InjectionBig counts. Without one, each sampling draws for a single
            // injection.
            var injection = (InjectionBig)_stages.FirstOrDefault(a => a is InjectionBig && a.IsActive);

            return (injection != null ? injection.CountInjection : 1);
        }

        protected virtual ushort GetSlivVial()
        {
            // A single sliv target uses vial C's code; otherwise the cycle code is used.
            return UseOnlyOneSlivVial ? GetVialCode(SpecialVials.C) : GetCycleABSCode();
        }

        protected virtual ushort[] GetSlivVials()
        {
            ushort slivVial = GetSlivVial();

            return new [] { slivVial };
        }

        protected virtual bool UseAllToSliv()
        {
            // Throws InvalidCastException unless the common parameters are AS2M14CommonParameters.
            return ((AS2M14CommonParameters)_commonParam).Use3SlivVial;
        }

        protected bool UseOnlyOneSlivVial
        {
            // Short-circuit order matters: a null _commonParam or the multiple-sandwich sampling
            // type returns true before UseAllToSliv casts.
            get { return _commonParam == null || _commonParam.SamplingType == SamplingType.IndirectGCSandwichMultiple || !UseAllToSliv(); }
        }

        #endregion

        #region Sub types compile

        public virtual void CompileCommonParameters(T compiler, CommonParameters commonParameters)
        {
        }
        public virtual void CompileTopWashing(T compiler, TopWashing topWashing)
        {
            TopWashingMake(compiler, topWashing,
                () => compiler.MovePistonToDownHz(_config.MinPistonSpeed));
        }
        /// <summary>
        /// The carriage alone moves to the sliv position and descends; then both axes are enabled
        /// and the piston is set to PP7/PP3, rounded away from zero. For example, 15/2 = 7.5 gives
        /// 8. The valve is opened for the washing time, then the caller's action drives the piston
        /// down before the carriage returns.
        /// </summary>
        protected void TopWashingMake(T compiler, TopWashing topWashing, Action moveDownAction)
        {
            compiler.SetGoal(Goal.OnlyCarret);
            MoveToSliv(compiler, GetSlivVials(), true);
            compiler.MoveCarretByDepth(_config.SlivVialDepth, _config.DefCarretSpeed);

            compiler.SetGoal(Goal.Both);
            compiler.MovePistonHz((short)Math.Round(_config.PP7 / _config.PP3, MidpointRounding.AwayFromZero), _config.DefPistonSpeed);

            compiler.Valve(ValveState.On);
            compiler.WaitTime(topWashing.WashingTime);
            compiler.Valve(ValveState.Off);

            moveDownAction();
            compiler.MoveCarretBySensors(SensorPosition.WashingPosition, _config.DefCarretSpeed);
        }
        protected void MoveToSliv(T compiler, ushort[] vials, bool isTopWashing = false)
        {
            // Uses the single-vial overload when possible and the array overload otherwise.
            if (vials.Length == 1)
            {
                compiler.MoveCassete(vials[0]);
            }
            else
            {
                compiler.MoveCassete(vials);
            }
        }
        public virtual void CompileSolventWashing(T compiler, SolventWashing solventWashing)
        {
            double vol = solventWashing.Volume;
            int count = solventWashing.Count;

            // A near-zero volume, a zero count or an empty vial list emits nothing. Otherwise each
            // listed wash vial gets its own full wash cycle.
            if (Utils.IsSame(vol, 0) || count == 0 || solventWashing.WashVials.IsEmpty()) return;

            foreach (var washVial in solventWashing.WashVials)
                MakeWashing(compiler, GetVialCode(washVial), GetSlivVials(), vol, count,
                            solventWashing.Speed, GetSolventVialDepth(), solventWashing.SamplingSpeed);
        }

        protected double GetSolventVialDepth()
        {
            // With no configured solvent depth, the sample vial depth from the common parameters
            // is used, or the maximum vial depth when none has been set.
            if (_config.SolventVialDepth == null)
            {
                if (_commonParam != null)
                    return _commonParam.VialDepth;
                return _config.MaxVialDepth;
            }

            var depth = _config.SolventVialDepth.Value;

            // A configured depth is capped. For example, 50 with a maximum of 40 yields 40.
            if (depth > _config.MaxSolventVialDepth)
            {
                return _config.MaxSolventVialDepth;
            }

            return depth;
        }

        public virtual void CompileAirWashing(T compiler, AirWashing airWashing)
        {
           double vol = airWashing.Volume;
           int count = airWashing.Count;
           int speed = airWashing.Speed;
           if (Utils.IsSame(vol, 0) || count == 0) return;

           compiler.MoveCassete(GetSlivVial());

           // A count of 1 emits a single draw and expel without cycle markers.
           bool useCycle = count > 1;
           if (useCycle)
           {
               compiler.BeginCycle(count);
           }

            compiler.MovePistonByVolume(vol, speed);
           compiler.MovePistonToDown(speed);

           if (useCycle)
           {
               compiler.EndCycle(count);
           }
        }

        public virtual void CompileSampleWashing(T compiler, SampleWashing sampleWashing, ushort sampleVial)
        {
            if (sampleWashing.Count == 0) return;

            // The requested volume passes through the syringe's sample-washing conversion before
            // use. Depth falls back to the maximum vial depth when no common parameters have been
            // seen.
            MakeWashing(compiler, sampleVial, GetSlivVials(), _config.Syringe.GetSampleWashingVolume(sampleWashing.Volume),
                        sampleWashing.Count, sampleWashing.Speed, _commonParam == null
                                                                       ? _config.MaxVialDepth
                                                                       : _commonParam.VialDepth, sampleWashing.SamplingSpeed);
        }

        /// <summary>
        /// Each of the count repetitions draws from the vial, settles for the sampling stage's
        /// delay, carries the liquid to the sliv position and expels it. With no speedUp, the draw
        /// uses the default piston speed in Hz units.
        /// </summary>
        protected virtual void MakeWashing(T compiler, ushort vial, ushort[] sliv, double volume, int count, int speedDown, double depth, int? speedUp = null, double? maxVolume = null)
        {
            var samplingDelay = GetSamplingStageDelay();
            var currentSafeSize = _config.Syringe.GetSafeVolume();

            compiler.BeginCycle(count);

            compiler.MoveCassete(vial);
            compiler.MoveCarretByDepth(depth, _config.MaxCarretSpeed);
            if (speedUp == null)
            {
                compiler.MovePistonByVolumeHz(volume, _config.DefPistonSpeed);
            }
            else
            {
                compiler.MovePistonByVolume(volume, speedUp.Value);
            }
            compiler.WaitTime(samplingDelay);
            compiler.MoveCarretBySensors(SensorPosition.WashingPosition, _config.DefCarretSpeed);

            compiler.SetGoal(Goal.OnlyCarret);
            MoveToSliv(compiler, sliv);
            compiler.MoveCarretByDepth(_config.SlivVialDepth, _config.DefCarretSpeed);

            compiler.SetGoal(Goal.Both);
            // For a speed above 1, a volume larger than the syringe's safe volume is first brought
            // down to the safe volume at minimum speed, and then fully expelled at speedDown. For
            // example, with volume 8 and safe volume 5, the piston goes to 5 slowly, then down. A
            // speed of 1 or less expels everything at minimum speed.
            if (speedDown > 1)
            {
                if (volume > currentSafeSize)
                {
                    compiler.MovePistonByVolumeHz(currentSafeSize, _config.MinPistonSpeed);
                }

                compiler.MovePistonToDown(speedDown);
            }
            else
            {
                compiler.MovePistonToDownHz(_config.MinPistonSpeed);
            }
            compiler.MoveCarretBySensors(SensorPosition.WashingPosition, _config.DefCarretSpeed);

            compiler.EndCycle(count);
        }

        protected virtual void CompileAirSampling(T compiler, AirSyringeSampling sampling, ushort sampleVial)
        {
            compiler.MoveCassete(sampleVial);
            
            // Reads the common parameters without a null check, so a CommonParameters stage must
            // have been compiled first.
            compiler.MoveCarretByDepth(_commonParam.VialDepth, _config.MaxCarretSpeed);

            compiler.MovePistonByVolume(sampling.Volume, sampling.Speed);
            compiler.WaitTime(sampling.Delay);

            compiler.MoveCarretBySensors(SensorPosition.WashingPosition, _config.DefCarretSpeed);
        }

        protected virtual void CompileSampling(T compiler, Sampling sampling, ushort sampleVial, double? volume)
        {
            compiler.MoveCassete(sampleVial);

            compiler.MoveCarretByDepth(_commonParam.VialDepth, _config.MaxCarretSpeed);

            // A positive Count adds a pre-rinse cycle that draws and expels sample before the real
            // draw. An air syringe expels at a safe speed derived from the sampling speed. Other
            // syringes first move slowly to the safe volume, then expel at a safe speed derived
            // from the syringe maximum.
            if (sampling.Count > 0)
            {
                compiler.BeginCycle(sampling.Count);
                var currentVolume = _config.Syringe.GetSampleWashingVolume(volume ?? sampling.Volume);

                compiler.MovePistonByVolume(currentVolume, sampling.Speed);
                compiler.WaitTime(sampling.Delay);

                if (_config.Syringe.IsAirSyringe)
                {
                    compiler.MovePistonToDown((ushort)_config.Syringe.GetSafeSpeed(currentVolume, sampling.Speed));
                }
                else
                {
                    var currentSafeSize = _config.Syringe.GetSafeVolume();
                    if (currentVolume > currentSafeSize)
                    {
                        compiler.MovePistonByVolumeHz(currentSafeSize, _config.MinPistonSpeed);
                    }

                    compiler.MovePistonToDown((ushort)_config.Syringe.GetSafeSpeed(currentVolume, _config.Syringe.MaxSpeed));
                }

                compiler.EndCycle(sampling.Count);
            }

            // Division binds before ??, so only the stage volume is split across injections, not
            // an explicit caller volume. For example, stage volume 10 and CountInjection 5 give 2
            // per draw.
            var bv = volume ?? sampling.Volume / GetCountInjection();
            compiler.MovePistonByVolume(bv, sampling.Speed);
            compiler.WaitTime(sampling.Delay);

            compiler.MoveCarretBySensors(SensorPosition.WashingPosition, _config.DefCarretSpeed);
        }

        /// <summary>
        /// Builds a layered draw. Piston targets are cumulative, so each layer adds its volume to
        /// the previous target. The up layer is drawn before the needle descends, the mid layer at
        /// depth, and the down layer after the needle returns. For example, start 0, up 1, mid 2,
        /// down 1 gives targets 1, 3 and 4. A zero layer adds nothing and is skipped.
        /// </summary>
        protected virtual void CompileSamplingSandwich(T compiler, ushort vial, double depth, int speed, double upVolume, double midVolume, double downVolume,
                                                       double startVolume = 0)
        {
            compiler.MoveCassete(vial);

            var currentVolume = startVolume + upVolume;
            if (upVolume > 0)
                compiler.MovePistonByVolume(currentVolume, speed);

            currentVolume += midVolume;

            if (midVolume > 0)
            {
                compiler.MoveCarretByDepth(depth, _config.MaxCarretSpeed);
                compiler.MovePistonByVolume(currentVolume, speed);
                compiler.Wait(_config.DefWaitTime);
                compiler.MoveCarretBySensors(SensorPosition.WashingPosition, _config.DefCarretSpeed);
            }

            currentVolume += downVolume;

            if (downVolume > 0)
                compiler.MovePistonByVolume(currentVolume, speed);

            compiler.Wait(_config.DefWaitTime);
        }

        protected virtual void CompileSamplingSandwich(T compiler, SamplingSandwich samplingSandwich, ushort sampleVial, double? volume)
        {
            CompileSamplingSandwich(compiler, sampleVial, 
                _commonParam.VialDepth,
                samplingSandwich.Speed,
                samplingSandwich.VolumeUp,
                volume ?? samplingSandwich.Volume,
                samplingSandwich.VolumeDown, 0);
        }

        protected virtual void CompileSamplingSandwichWithSolvent(T compiler, SamplingSandwichWithSolvent sampling, ushort sampleVial, double? volume)
        {
            // The first pass draws the up, solvent and mid layers from the solvent vial.
            CompileSamplingSandwich(compiler, GetVialCode(sampling.SolventVial),
                GetSolventVialDepth(),
                sampling.Speed,
                sampling.VolumeUp, sampling.SolventVolume, sampling.VolumeMid, 0);

            // The second pass continues from the volume already drawn. For example, up 1, solvent
            // 2 and mid 1 start it at 4; a sample of 3 and down 1 then give targets 7 and 8.
            CompileSamplingSandwich(compiler, sampleVial,
                _commonParam.VialDepth,
                sampling.Speed,
                0, volume ?? sampling.Volume, sampling.VolumeDown, sampling.VolumeUp + sampling.SolventVolume + sampling.VolumeMid);
        }

        protected virtual void CompileSamplingSandwichWithStandart(T compiler, SamplingSandwichWithStandart sampling, ushort sampleVial, double? volume)
        {
            // The standard vial number is cast directly, without going through GetVialCode.
            CompileSamplingSandwich(compiler, (ushort)sampling.StandartVial,
                _commonParam.VialDepth,
                sampling.Speed,
                sampling.VolumeUp, sampling.StandartVolume, sampling.VolumeMid, 0);

            CompileSamplingSandwich(compiler, sampleVial,
                _commonParam.VialDepth,
                sampling.Speed,
                0, volume ?? sampling.Volume, sampling.VolumeDown, sampling.VolumeUp + sampling.StandartVolume + sampling.VolumeMid);
        }

        /// <summary>
        /// The evaporator number must fit in a byte. The GC start signal is sent only when
        /// sendStart is true. Before the final push, a sample larger than the syringe's critical
        /// volume is pushed slowly down to that volume.
        /// </summary>
        protected virtual void CompileInjection(T compiler, int evaporatorNumber, int startChannel, bool sendStart, int speed, double timeBefore, double timeAfter,
                                        double sampleVolume)
        {
            compiler.MoveToEvaporator((byte)evaporatorNumber);

            if (sendStart)
            {
                compiler.StartGC(startChannel);
            }
            
            compiler.MoveCarretByEvaporatorDepth(_commonParam.EvaporatorDepth, _config.MaxEvaporatorDepth, _config.MaxCarretSpeed);
            compiler.WaitTime(timeBefore);

            var airByBody = _config.Syringe.CriticalVolume;
            if (sampleVolume > airByBody)
            {
                compiler.MovePistonByVolumeHz(airByBody, _config.MinPistonSpeed);
            }

            compiler.MovePistonToDown(speed);
            compiler.WaitTime(timeAfter);

            compiler.MoveCarretBySensors(SensorPosition.WashingPosition, _config.MaxCarretSpeed);
        }

        protected void CompileInjection(T compiler, Injection injection, int startChannel, double sampleVolume, int evaporatorPosition = 0)
        {
            // The compiler's own probe-entry routine is tried first; a false result falls back to
            // the built-in sequence, which always sends the GC start.
            if (!compiler.EnterProbe(_commonParam.EvaporatorDepth, injection.Speed, injection.TimeBefore, injection.TimeAfter, startChannel, sampleVolume, evaporatorPosition))
            {
                CompileInjection(compiler, evaporatorPosition, startChannel, true,
                                 injection.Speed, injection.TimeBefore, injection.TimeAfter, sampleVolume);
            }
        }

        /// <summary>
        /// Returns false only when the first EnterProbe declines, so the caller can use
        /// CompileInjectionBig instead. The result of the EnterProbe calls inside the cycle is not
        /// checked.
        /// </summary>
        protected bool CompileInjectionBigEx(T compiler, InjectionBig injection, int startChannel, double sampleVolume, int evaporatorPosition = 0)
        {
            if (!compiler.EnterProbe(_commonParam.EvaporatorDepth, injection.Speed, injection.TimeBefore, injection.TimeAfter, startChannel, sampleVolume, evaporatorPosition))
            {
                return false;
            }

            // CountInjection 3 gives a cycle of 2 repeats after the first injection. Each repeat
            // waits, re-samples through samplingStage and injects again, so a sampling stage must
            // have been compiled earlier when the count exceeds 1.
            int cic = injection.CountInjection - 1;
            if (cic > 0)
            {
                compiler.BeginCycle(cic);

                compiler.WaitTime(injection.Delay);

                samplingStage();

                compiler.EnterProbe(_commonParam.EvaporatorDepth, injection.Speed, injection.TimeBefore, injection.TimeAfter, startChannel, sampleVolume, evaporatorPosition);
                
                compiler.EndCycle(cic);
            }

            return true;
        }

        protected void CompileInjectionBig(T compiler, InjectionBig injection,
            int evaporatorNumber, int startChannel, double sampleVolume)
        {
            CompileInjection(compiler, evaporatorNumber, startChannel, true,
                             injection.Speed, injection.TimeBefore, injection.TimeAfter, sampleVolume);

            int cic = injection.CountInjection - 1;
            if (cic > 0)
            {
                compiler.BeginCycle(cic);

                compiler.WaitTime(injection.Delay);

                samplingStage();

                // Repeat injections pass sendStart false, so the GC is started only by the first
                // injection.
                CompileInjection(compiler, evaporatorNumber, startChannel, false,
                            injection.Speed, injection.TimeBefore, injection.TimeAfter, sampleVolume);
                compiler.EndCycle(cic);
            }
        }

        protected virtual void CompileSamplePreparation(T compiler, SamplePreparationStage samplePreparation)
        {
            // Sends the raw code 7 directly, so _prevStage keeps the SamplePreparation value
            // already set by Compile.
            compiler.SetStage(7);

            // A negative delay is clamped to zero.
            double delay = Math.Max(samplePreparation.Delay, 0);
            foreach (var part in samplePreparation.Parts)
            {
                CompileSamplePreparationPart(compiler, part, delay);
            }
        }

        protected virtual void CompileSamplePreparationPart(T compiler, SamplePreparationPart part, double delay)
        {
            ushort s = GetVialCode(part.From);
            ushort d = GetVialCode(part.To);
            double vol = part.Volume;
            var sy = _config.Syringe;

            // An unknown or empty vial (code 0), identical source and destination, or a near-zero
            // volume emits nothing.
            if (s == 0 || d == 0 || s == d || Utils.IsSame(vol, 0))
                return;

            // A negative volume means a transfer in the opposite direction, so the vials are
            // swapped and the sign is dropped.
            if (vol < 0)
            {
                var tmp = s;
                s = d;
                d = tmp;
                vol = -vol;
            }

            var f1 = sy.CriticalVolume;

            // The transfer is split into full loads of the syringe's critical volume plus a
            // remainder. For example, 12 with a critical volume of 5 gives a cycle of 2 loads of
            // 5, then one transfer of 2.
            var cycleCount = (int)(vol / f1);

            if (cycleCount > 0)
            {
                compiler.BeginCycle(cycleCount);
                CompileTransferSample(compiler, s, d, f1, delay);
                compiler.EndCycle(cycleCount);
            }

            f1 = vol - cycleCount * f1;
            CompileTransferSample(compiler, s, d, f1, delay);

            // Sends the cassette to position 0 after the part.
            compiler.MoveCassete(0);
        }

        private void CompileTransferSample(T compiler, ushort source, ushort dest, double volume, double delay)
        {
            // A zero remainder (an exact multiple of the critical volume) is skipped.
            if (Utils.IsSame(volume, 0))
                return;

            compiler.MoveCassete(source);
            // Liquid is drawn at the maximum vial depth and released at the minimum depth in the
            // destination.
            compiler.MoveCarretByDepth(_config.MaxVialDepth, _config.DefCarretSpeed);
            compiler.MovePistonByVolumeHz(volume, _config.DefPistonSpeed);
            compiler.WaitTime(delay);
            compiler.MoveCarretBySensors(SensorPosition.WashingPosition, _config.DefCarretSpeed);

            compiler.MoveCassete(dest);
            compiler.MoveCarretByDepth(_config.MinVialDepth, _config.DefCarretSpeed);
            compiler.MovePistonToDownHz(_config.DefPistonSpeed);
            compiler.MoveCarretBySensors(SensorPosition.WashingPosition, _config.DefCarretSpeed);
        }


        public ushort GetVialCode(string value)
        {
            // Null or empty input gives code 0, which the sample-preparation code treats as no
            // vial.
            if (string.IsNullOrEmpty(value)) return 0;

            switch (value)
            {
                case "A":
                    return GetVialCode(SpecialVials.A);
                case "B":
                    return GetVialCode(SpecialVials.B);
                case "C":
                    return GetVialCode(SpecialVials.C);
                case "D":
                    return GetVialCode(SpecialVials.D);
                default:
                    ushort ustate;
                    // Any other text must parse as an unsigned 16-bit number. Anything else,
                    // including values above 65535, falls through to 0.
                    if (UInt16.TryParse(value, out ustate))
                        return ustate;
                    break;
            }

            return 0;
        }

        #endregion
    }
}
