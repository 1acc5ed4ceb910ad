/*
 * Base node of a wrapper tree built over an object graph. Each node keeps its parent, a name and
 * the object it reads from, and derived classes bind to that object through Initialize during
 * construction. Path, FullVisualName and Depth are computed on demand by walking Parent links.
 * WrapperFactory uses the ancestor-owner check to stop cycles, and IsSelected notifies bound
 * views.
 */
using System.ComponentModel;
using Rennodex.DataManager.Helpers;

namespace Rennodex.DataManager.Analytic.Wrappers
{
    public abstract class WrapperBase : INotifyPropertyChanged
    {
        private readonly WrapperBase _parent;
        private readonly string _name;
        private readonly object _owner;
        private bool _isSelected;

        public const string PropertySplitter = "\0";

        protected WrapperBase(WrapperBase parent, string name, object owner)
        {
            _parent = parent;
            _name = name;
            _owner = owner;
            // Runs before any derived constructor body, so overrides can use Name and Owner but
            // not state set in their own constructors.
            Initialize(owner);
        }

        /// <summary>
        /// Rebuilt on every access: a root "Sample" with a child "Peaks" gives "Sample", a NUL
        /// character, then "Peaks".
        /// </summary>
        protected string GetPath()
        {
            var currentPath = GetPathId();
            if (Parent != null)
                return Parent.Path + PropertySplitter + currentPath;
            return currentPath;
        }

        public string FullVisualName => Parent != null ? Parent.FullVisualName + "." + VisualName : VisualName;
        public string Name => _name;
        public WrapperBase Parent => _parent;

        /// <summary>Глубина в дереве: корень = 0, его дети = 1, и т.д.</summary>
        public int Depth
        {
            get
            {
                // A root gives 0, and a grandchild walks two Parent links and gives 2.
                int depth = 0;
                WrapperBase cur = Parent;
                while (cur != null) { depth++; cur = cur.Parent; }
                return depth;
            }
        }

        /// <summary>True, если <paramref name="value"/> — владелец этого узла или одного из предков по цепочке Parent.</summary>
        public bool IsOwnedByAncestor(object value)
        {
            if (value == null) return false;
            // The check starts at this node itself and compares by reference, so an equal but
            // distinct object does not count.
            for (var p = this; p != null; p = p.Parent)
                if (ReferenceEquals(p.Owner, value)) return true;
            return false;
        }

        public string Path => GetPath();
        public object Owner => _owner;
        public string VisualName => GetVisualName();

        protected virtual string GetVisualName()
        {
            return PropertyDictionary.GetName(Name);
        }

        protected virtual string GetPathId()
        {
            return _name;
        }

        protected abstract void Initialize(object owner);

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // There is no equality check, so every assignment raises the event.
                _isSelected = value;
                PropertyChanged.Raise(this, "IsSelected");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
