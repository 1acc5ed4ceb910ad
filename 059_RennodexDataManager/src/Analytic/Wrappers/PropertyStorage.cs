/*
 * Stores property wrappers keyed by their tree path; adding a path that is already present is
 * ignored, so the first wrapper for a path is kept.
 */
namespace Rennodex.DataManager.Analytic.Wrappers
{
    public class PropertyStorage : Dictionary<string, IPropertyWrapper>
    {
        /// <summary>
        /// This hides Dictionary.Add rather than overriding it, so the duplicate check applies only
        /// through a PropertyStorage reference, and the indexer still overwrites.
        /// </summary>
        public new void Add(string key, IPropertyWrapper value)
        {
            if (Keys.Contains(key))
                return;
            base.Add(key, value);
        }
    }
}
