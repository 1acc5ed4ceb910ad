using Rennodex.Msd.Communication.Helpers;
using Rennodex.Msd.Communication.Web;

namespace Rennodex.Msd.AutoTune.Tests
{
    /// <summary>
    /// Lens channels the lens test sweeps.
    /// </summary>
    public enum LensChannel
    {
        Extr,
        Lens1,
        Lens2,
        Lens3,
        Lens4,
        Omega,
    }

    /// <summary>
    /// A measured value of a test, with the range it must fall in when it has one.
    /// </summary>
    public class TestTableCell : NotifyPropertyChanged
    {
        private double _value = double.NaN;
        private double _min = double.NegativeInfinity;
        private double _max = double.PositiveInfinity;

        public double Value
        {
            get => _value;
            private set => SetProperty(ref _value, value);
        }

        public double Min => _min;
        public double Max => _max;

        /// <summary>
        /// A value that is a number and lies in the range; NaN (a failed measurement) never is.
        /// </summary>
        public bool IsValid => !double.IsNaN(Value) && _min <= Value && Value <= _max;

        public void SetValue(double value)
        {
            _min = double.NegativeInfinity;
            _max = double.PositiveInfinity;
            Value = value;
        }

        public void SetRangeValue(double value, double min, double max)
        {
            _min = min;
            _max = max;
            Value = value;
        }

        internal void Clear()
        {
            SetValue(double.NaN);
        }
    }

    /// <summary>
    /// One row of a test's table: its name and its measured cell shown with the given number of decimals.
    /// </summary>
    public class TestTableRow
    {
        private readonly int _digits;

        public string Name { get; }
        public TestTableCell Cell { get; } = new TestTableCell();
        public bool IsValid => Cell.IsValid;

        public TestTableRow(string name, int digits)
        {
            Name = name;
            _digits = digits;
        }

        public void Clear()
        {
            Cell.Clear();
        }

        public TableCell[] WebTableCells()
        {
            var range = double.IsInfinity(Cell.Min) && double.IsInfinity(Cell.Max) ? null : Cell.Min + ".." + Cell.Max;
            return new[]
            {
                new TableCell { Value = Name },
                new TableCell { Value = double.IsNaN(Cell.Value) ? string.Empty : Cell.Value.ToString("f" + _digits), Info = range, Color = Color.FromBool(IsValid) },
            };
        }
    }
}
