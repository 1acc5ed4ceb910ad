/*
 * Declares a marker attribute with no members, which can be applied only to classes.
 */
namespace Rennodex.Panel.Common.Helpers;

[AttributeUsage(AttributeTargets.Class)]
public class ProxyAttribute : Attribute
{
}
