/*
 * Names the value sets that ScriptTypeAttr can put on a property; GetValues maps each one to its
 * strings, except Date, which gives null.
 */
namespace Analytic4.Model.CodeGenerator
{
    public enum ScriptTypes
    {
        Date,
        InjectionType,
        PeakWeightType,
        ModeConfigItemType,
        MethodType,
        FunctionType,
        ResponseType,
        IdentificationType,
        ImprovedSpectrType,
        MsdIdentificationStatus,
        Msd41SourceType

    }
}
