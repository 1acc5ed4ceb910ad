/*
 * Roots a wrapper tree over one Chromatogram and resolves NUL-separated paths to the property
 * wrapper they name. Its path id and visual name are its plain Name, unlike the bracketed ids
 * ClassWrapper builds.
 */
using System;
using System.Linq;

namespace Rennodex.DataManager.Analytic.Wrappers
{
    public class ChromatogramWrapper : ClassWrapper
    {
        private readonly Chromatogram _chromatogram;

        public ChromatogramWrapper(
            WrapperBase parent,
            string name,
            Chromatogram chromatogram)
            : base(parent, name, chromatogram)
        {
            _chromatogram = chromatogram;
        }
        
        public Chromatogram Chromatogram => _chromatogram;

        protected override string GetPathId()
        {
            return Name;
        }

        protected override string GetVisualName()
        {
            return Name;
        }


        /// <summary>
        /// Each step appends the next segment to the running prefix and looks up the whole prefix
        /// in the current wrapper's Properties. Keys must therefore be full paths, as ClassWrapper
        /// and EnumerableWrapper store them. For "R\0Passport\0name" it looks up "R\0Passport",
        /// then "R\0Passport\0name". The first PropertyWrapper reached is returned even if segments
        /// remain. A missing key, a one-segment path, or a walk that ends on another kind of
        /// wrapper gives null.
        /// </summary>
        public PropertyWrapper this[string path]
        {
            get
            {
                if (string.IsNullOrEmpty(path))
                    return null;

                var parts = path.Split(new[] { "\0" }, StringSplitOptions.None);

                if (parts.Length < 2)
                    return null;

                WrapperBase result = this;

                var current = parts[0];

                foreach (var subpath in parts.Skip(1))
                {
                    current += "\0" + subpath;
                    WrapperBase newResult = null;
                    if (result is ClassWrapper classWrapper)
                    {
                        if (!classWrapper.Properties.TryGetValue(current, out newResult))
                            return null;
                        result = newResult;
                    }
                    else if (result is EnumerableWrapper enumerableWrapper)
                    {
                        if (!enumerableWrapper.Properties.TryGetValue(current, out newResult))
                            return null;

                        result = newResult;
                    }

                    if (result is PropertyWrapper lastWrapper)
                        return lastWrapper;
                }

                return null;
            }
        }

        public bool IsCalcExecuted => true;
    }
}
