/*
 * Chooses the WPF data template for a parameter cell from the kind of the parameter's Info.
 * CellTemplateSelector maps bool parameters, enumerations, programmable parameters and everything
 * else to their own templates. AllowableTemplateSelector chooses only between an allowable-values
 * editor for enumerations and a placeholder. Both expect Param items, and the templates come from
 * their settable properties.
 */
#region Using directives

using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Rennodex.Panel.Common;

#endregion

namespace Rennodex.GCEmulator.VirtualChromatograph.UI
{
    public class CellTemplateSelector : DataTemplateSelector
    {
        #region Properties
        public DataTemplate TextTemplate { get; set; }
        public DataTemplate BoolTemplate { get; set; }
        public DataTemplate EnumTemplate { get; set; }
        public DataTemplate ProgrammableTemplate { get; set; }

        public DataTemplate Empty { get; set; }
        public List<ParamCategory> ParamCategories { get; set; }
        #endregion

        public CellTemplateSelector()
        {
            ParamCategories = new List<ParamCategory> ();
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var param = item as Param;
            if (param == null)
                return null;
            // The bool check runs first, so a parameter whose Info is an EnumInfo or ProgInfo but
            // whose Type is bool still gets BoolTemplate. Items that aren't a Param get no
            // template.
            if (param.Info.Type == typeof (bool))
                return BoolTemplate;
            if (param.Info is EnumInfo)
                return EnumTemplate;
            if (param.Info is ProgInfo)
                return ProgrammableTemplate;

            return TextTemplate;


        }
    }

    public class AllowableTemplateSelector : CellTemplateSelector
    {
        #region Properties
        public DataTemplate AllowableTemplate { get; set; }
        public DataTemplate DummyTemplate { get; set; }
        #endregion

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Unlike the base class, items that aren't a Param get DummyTemplate rather than null,
            // and the base selection is never consulted.
            var param = item as Param;
            if( param == null)
                return DummyTemplate;
            if (!(param.Info is EnumInfo))
                return DummyTemplate;

            return AllowableTemplate;


        }
    }
}
