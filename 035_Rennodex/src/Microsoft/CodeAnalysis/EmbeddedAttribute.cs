/*
 * Marker attribute type with no members, usable as an attribute only.
 */
namespace Microsoft.CodeAnalysis
{
    sealed class EmbeddedAttribute : System.Attribute
    {
        
    }
}
