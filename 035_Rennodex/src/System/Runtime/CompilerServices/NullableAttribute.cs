// ReSharper disable once CheckNamespace
namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Carries nullable annotations as flag bytes on the listed targets.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter, AllowMultiple = false, Inherited = false)]
    sealed class NullableAttribute : Attribute
    {
        /// <summary>
        /// Holds one flag per annotated type part.
        /// </summary>
        public readonly byte[] NullableFlags;

        /// <summary>
        /// A single flag is wrapped in a one-element array.
        /// </summary>
        public NullableAttribute(byte b)
        {
            NullableFlags = new[] { b };
        }

        /// <summary>
        /// Keeps the array passed in as the flags.
        /// </summary>
        public NullableAttribute(byte[] bytes)
        {
            NullableFlags = bytes;
        }
    }
}
