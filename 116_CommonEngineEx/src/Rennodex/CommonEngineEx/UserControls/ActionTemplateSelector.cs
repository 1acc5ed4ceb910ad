/*
 * Picks ActionTemplate for a Message that has an Action, and DefaultTemplate for any other Message
 * or for any non-Message item.
 */
using System.Windows;
using Rennodex.Chromatogram.Model;
using Rennodex.Converter.Common.CommonControls;
using CommonEngineEx.Classes;

namespace Rennodex.CommonEngineEx.UserControls
{
	public class ActionTemplateSelector : TemplateSelector
	{
		public DataTemplate DefaultTemplate { get; set; }
		public DataTemplate ActionTemplate { get; set; }

		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			// The as-cast yields null for any item that is not a Message, and such an item gets
			// DefaultTemplate.
			var msg = item as Chromatogram.Model.Message;
			if (msg.IsNull())
			{
				return DefaultTemplate;
			}
			if (!msg.Action.IsNull())
			{
				return ActionTemplate;
			}
			return DefaultTemplate;
		}
	}
}
