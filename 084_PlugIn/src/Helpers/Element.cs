namespace PlugIn.Helpers
{
    /// <summary>
    /// One gas of an analysis: the measured text (a "+" may follow the value), the limit it is
    /// compared with, and the colour it is shown in ("Red" when over the limit).
    /// </summary>
    public class Element : BasePropertyChanged
    {
        private string _measuredValue;
        private string _limitValue;
        private string _color;

        public string MeasuredValue
        {
            get { return _measuredValue; }
            set { _measuredValue = value; OnPropertyChanged("MeasuredValue"); }
        }

        public string LimitValue
        {
            get { return _limitValue; }
            set { _limitValue = value; OnPropertyChanged("LimitValue"); }
        }

        public string Color
        {
            get { return _color; }
            set { _color = value; OnPropertyChanged("Color"); }
        }
    }
}
