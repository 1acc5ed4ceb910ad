/*
 * A named number with a description that notifies on change. SetParamEvent passes Id and Value to
 * its formula, and GetParamValueEvent overwrites the Value of the variable whose Id it matches.
 */
using System;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.SvcOps
{
    [Serializable]
    public class Variable : NotifyPropertyChanged
    {
        /// <summary>
        /// New variables start with the Id "Value".
        /// </summary>
        private string _id = "Value";
        private double _value;
        private string _description;

        public string Id
        {
            get
            {
                return _id;
            }
            set
            {
                SetProperty(ref _id, value);
            }
        }

        public double Value
        {
            get
            {
                return _value;
            }
            set
            {
                SetProperty(ref _value, value);
            }
        }

        public string Description
        {
            get
            {
                return _description;
            }

            set
            {
                SetProperty(ref _description, value);
            }
        }
    }
}
