/*
 * Declares the attribute types the C# compiler emits for nullable reference annotations, so they
 * exist inside this assembly even when the target framework does not supply them.
 */
namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : System.Attribute
    {
        public EmbeddedAttribute()
        {
        }
    }
}

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter, AllowMultiple = false, Inherited = false)]
    internal sealed class NullableAttribute : Attribute
    {
        /// <summary>
        /// One flag per type position in the annotated signature; a single-element array applies
        /// its flag to every position.
        /// </summary>
        public readonly byte[] NullableFlags;
        public NullableAttribute(byte flag)
            => this.NullableFlags = new byte[] { flag };
        public NullableAttribute(byte[] flags)
            => this.NullableFlags = flags;
    }


    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Interface | AttributeTargets.Delegate, AllowMultiple = false, Inherited = false)]
    internal sealed class NullableContextAttribute : Attribute
    {
        /// <summary>
        /// Default nullability for members inside the annotated scope, in the same encoding as
        /// NullableFlags.
        /// </summary>
        public readonly byte Flag;
        public NullableContextAttribute(byte flag)
            => Flag = flag;
    }
}
