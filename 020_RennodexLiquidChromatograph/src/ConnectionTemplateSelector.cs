/*
 * Picks a connection's template by the interface it implements. Serial is checked before TCP, so
 * an item implementing both gets the serial template, and any other item gets null.
 */
using System.Windows;
using System.Windows.Controls;
using Rennodex.VirtualChromatograph.Common.Interfaces;

namespace Rennodex.LiquidChromatograph
{
	public class ConnectionTemplateSelector : DataTemplateSelector
	{
		public DataTemplate IpConnectionTemplate { get; set; }
		public DataTemplate SerialConnectionTemplate { get; set; }

		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			if (item is ILcSerialConnection)
				return SerialConnectionTemplate;
			if (item is ILcTcpConnection)
				return IpConnectionTemplate;
			return null;
		}
	}
}
