using System.Collections.ObjectModel;

namespace PlugIn.Helpers
{
    /// <summary>
    /// Node of the equipment tree (base, station, place, equipment) or of the setup tree; TKey is
    /// the key of the row the node shows.
    /// </summary>
    public class TreeNode : BasePropertyChanged
    {
        private string _name;
        private string _color;
        private bool _isExpanded;
        private bool _isSelected;
        private bool _isBoldFont;

        public TreeNode(TreeNode parent)
        {
            Parent = parent;
            Children = new ObservableCollection<TreeNode>();
        }

        /// <summary>
        /// Copy of a node (for a node dragged to another tree), with copies of its children when
        /// withChildren is set; the copy keeps the source's parent until it is added elsewhere.
        /// </summary>
        public TreeNode(TreeNode source, bool withChildren) : this(source.Parent)
        {
            Name = source.Name;
            TKey = source.TKey;
            Level = source.Level;
            Color = source.Color;
            IsBoldFont = source.IsBoldFont;
            if (withChildren)
                foreach (var child in source.Children)
                    Children.Add(new TreeNode(child, true) { Parent = this });
        }

        public TreeNode Parent { get; set; }
        public ObservableCollection<TreeNode> Children { get; set; }
        public int TKey { get; set; }
        public int Level { get; set; }

        public string Name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged("Name"); }
        }

        public string Color
        {
            get { return _color; }
            set { _color = value; OnPropertyChanged("Color"); }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { _isExpanded = value; OnPropertyChanged("IsExpanded"); }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; OnPropertyChanged("IsSelected"); }
        }

        public bool IsBoldFont
        {
            get { return _isBoldFont; }
            set { _isBoldFont = value; OnPropertyChanged("IsBoldFont"); }
        }
    }
}
