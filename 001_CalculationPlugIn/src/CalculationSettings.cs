using System;
using PlugIn;
using PlugIn.Helpers;

namespace CalculationPlugIn
{
    /// <summary>
    /// Class used to store calculation settings.
    /// </summary>
    public class CalculationSettings
    {
        /// <summary>
        /// Property used to determine if OneAndHalf method calculation is possible.
        /// </summary>
        public bool OneAndHalf
        {
            get;
            set;
        }

        /// <summary>
        /// Property used to determine if whether a not analysed voltages and currents will be shown or not.
        /// </summary>
        public bool ShowNotAnalysedComponent
        {
            get;
            set;
        }

        /// <summary>
        /// Property used to determine the precision of the displayed calculation log.
        /// </summary>
        public int Accuracy
        {
            // Holds zero after the default constructor, and no range is enforced, so any int is
            // kept as given.
            get;
            set;
        }

        /// <summary>
        /// Property used to determine the transformer on which the calculation is done.
        /// </summary>
        public Transformer SelectedTransformer
        {
            // Stays null when the default constructor is used, so code reading it must set it
            // first or handle null.
            get;
            set;
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public CalculationSettings()
        {
        }

        /// <summary>
        /// Constructor used to set up calculation settings.
        /// </summary>
        /// <param name="oneAndHalf">Indecator of whether a One and Half calculation method is avalaible</param>
        /// <param name="showNotUsed">Indecator of whether a not aalysed voltages and currents will be shown or not</param>
        /// <param name="accuracy">Displayed calculation log precision.</param>
        /// <param name="selectedTransformer">The transformer on which the calculation is done.</param>
        public CalculationSettings(bool oneAndHalf, bool showNotUsed, int accuracy, Transformer selectedTransformer)
        {
            // No argument is checked here, so a negative accuracy or a null transformer is stored
            // exactly as passed.
            OneAndHalf = oneAndHalf;
            // The showNotUsed argument feeds ShowNotAnalysedComponent; both flags stay false under
            // the parameterless constructor.
            ShowNotAnalysedComponent = showNotUsed;
            Accuracy = accuracy;
            SelectedTransformer = selectedTransformer;
        }
    }
}
