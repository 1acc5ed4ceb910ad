/*
 * Maps each ScriptTypes value to the array of allowed strings gathered from the constant classes,
 * so a property tagged with ScriptTypeAttr can have its permitted values listed. Each call builds
 * a new array, so a caller can change it without affecting later calls. Date has no case and
 * returns null, so callers must check for null before iterating. The name constants at the top are
 * plain identifier strings that GetValues itself does not read.
 */
using System;

namespace Analytic4.Model.CodeGenerator
{
    public static class ScriptTypesExtension
    {
        public const string FunctionFactory = "FunctionFactory";
        public const string Object = "obj";
        public const string DeepCopy = "deepCopy";
        public const string Source = "source";
        public const string Dest = "dest";
        public const string PropertyName = "propertyName";
        public const string ThisVar = "this";

        /// <summary>
        /// The order follows the declaration order in each constant class; for example,
        /// PeakWeightType gives none at index 0 and dd at index 7.
        /// </summary>
        public static String[] GetValues(this ScriptTypes type)
        {
            switch (type)
            {
                case ScriptTypes.InjectionType:
                    return new[]
                    {
                        InjectionType.analysis,
                        InjectionType.calibration,
                        InjectionType.baseline,
                        InjectionType.control
                    };
                case ScriptTypes.PeakWeightType:
                    return new[]
                    {
                        PeakWeigtType.none,
                        PeakWeigtType.x,
                        PeakWeigtType.xx,
                        PeakWeigtType.y,
                        PeakWeigtType.yy,
                        PeakWeigtType.nc,
                        PeakWeigtType.ncc,
                        PeakWeigtType.dd
                    };
                // These values come from Analytic4.Model.ModeConfigItemType, not from the
                // CodeGenerator namespace, and unlike the other sets they are capitalized, as in
                // InstrumentMethod.
                case ScriptTypes.ModeConfigItemType:
                    return new[]
                    {
                        Analytic4.Model.ModeConfigItemType.instrumentMethod,
                        Analytic4.Model.ModeConfigItemType.instrument,
                        Analytic4.Model.ModeConfigItemType.msd,
                        Analytic4.Model.ModeConfigItemType.device,
                        Analytic4.Model.ModeConfigItemType.param
                    };
                case ScriptTypes.MethodType:
                    return new[]
                    {
                        MethodType.classic,
                        MethodType.msdChannel
                    };
                case ScriptTypes.FunctionType:
                    return new[]
                    {
                        FunctionType.polynomial,
                        FunctionType.piecewise,
                        FunctionType.tabular,
                        FunctionType.average
                    };
                case ScriptTypes.ResponseType:
                    return new[]
                    {
                        ResponseType.area,
                        ResponseType.height
                    };
                case ScriptTypes.IdentificationType:
                    return new[]
                    {
                        IdentificationType.usual,
                        IdentificationType.reper,
                        IdentificationType.undetected,
                        IdentificationType.confirmative
                    };
                case ScriptTypes.ImprovedSpectrType:
                    return new[]
                    {
                        ImprovedSpectrType.clear,
                        ImprovedSpectrType.substraction
                    };
                case ScriptTypes.MsdIdentificationStatus:
                    return new[]
                    {
                        MsdIdentificationStatus.pass,
                        MsdIdentificationStatus.not_pass
                    };
                case ScriptTypes.Msd41SourceType:
                    return new[]
                    {
                        Msd41SourceType.scan,
                        Msd41SourceType.sim
                    };
                // Date lands here, so GetValues(ScriptTypes.Date) returns null rather than an
                // empty array.
                default: return null;
            }
        }
    }
}
