/*
 * Copies values between an AsOldMode and any other object by matching public property names
 * through reflection. ToAsOldMode and FromAsOldMode only fix the direction. Both hand the work to
 * Copy, which fills the given target instance and returns that same instance.
 */
using System.Linq;
using System.Reflection;
using Rennodex.Panel.Periphery.Common.Helpers;

namespace Rennodex.Panel.Periphery.Common.Helpers
{
    public static class AutosamplerHelper
    {
        public static AsOldMode ToAsOldMode(this object source, AsOldMode target)
        {
            return source.Copy(target);
        }

        public static T FromAsOldMode<T>(this AsOldMode source, T target)
        {
            return source.Copy(target);
        }

        static T Copy<T>(this object source, T target)
        {
            // Only writable target properties and readable source properties take part. A name
            // with no match on the other side is skipped. Because matching is by name alone, a
            // pair with incompatible types makes SetValue throw.
            var targetProps = target.GetType().GetProperties().Where(p => p.CanWrite).ToArray();
            var sourceProps = source.GetType().GetProperties().Where(p => p.CanRead).ToArray();

            // Pairs every target property with every source property and keeps the pairs whose
            // names are equal. The cost grows with the product of the two property counts.
            var pairs = targetProps.SelectMany(targetProp => sourceProps.Select(sourceProp => new
            {
                TargetProp = targetProp, SourceProp = sourceProp
            })).Where(o => o.SourceProp.Name == o.TargetProp.Name).Select(o => new
            {
                SourceProp = o.SourceProp, TargetProp = o.TargetProp
            });

            foreach (var pair in pairs)
            {
                var val = pair.SourceProp.GetValue(source);
                // Each value passes through the target's own setter, so setter logic runs. For
                // AsOldMode, copying a zero into RinseTime or RinsePumpingCount also switches
                // RinseType.
                pair.TargetProp.SetValue(target, val);
            }

            return target;
        }
    }
}
