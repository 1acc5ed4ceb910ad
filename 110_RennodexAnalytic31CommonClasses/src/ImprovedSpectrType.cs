/*
 * Enum with two members, Clear and Substraction, marked for data-contract serialization.
 */
using System.Runtime.Serialization;

namespace Rennodex.Analytic31.CommonClasses
{
    [DataContract]
    public enum ImprovedSpectrType
    {
        [EnumMember]
        Clear,

        [EnumMember]
        Substraction,
    }
}
