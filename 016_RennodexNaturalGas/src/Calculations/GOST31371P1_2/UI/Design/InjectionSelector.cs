/*
 * Edits the injection selection property through a modal InjectionSelectDialog built on the
 * project's data provider, starting from the current identifier string. On OK, the selected
 * injections' identifiers are joined with ";", the same format InjectionConverter splits for
 * display. Dialog limits come from InjectionSelectOptionsAttribute on the edited property, or are
 * 1, 1, 1 without it. A failure while building or showing the dialog is reported in a message box,
 * and the value is left unchanged.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using Rennodex.Auxiliary.Text;
using Rennodex.IO.ProjectAccess;
using Rennodex.NaturalGas.UI.Design;
using Rennodex.NaturalGas.UI.Forms;


namespace Rennodex.NaturalGas.Calculations.GOST31371P1_2.UI.Design
{
	public class InjectionSelector : System.Drawing.Design.UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			// A modal editor is offered only when a descriptor context exists.
			if(context != null)
				return UITypeEditorEditStyle.Modal;
			else
				return base.GetEditStyle(context);
		}
		
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, Object value)
		{
			// Without a context, provider, editor service or data provider, the incoming value
			// passes through unchanged.
			if(context != null && provider != null)
			{
				var wsed = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
				if(wsed != null)
				{
					var attr = InjectionSelectOptionsAttribute.FromProperty(context.PropertyDescriptor);
					var psdata = ((ICalculationPresetPresenter)context.Instance).GetSetupData();
					if (psdata.ProjectAccessManager.Provider != null)
					{
						try
						{
							// Without the attribute, 1, 1, 1 takes the place of the attribute's
							// Minimum, Maximum and Hint.
							var dialog = attr == null
								? new InjectionSelectDialog(psdata.ProjectAccessManager.Provider, (String) value, 1, 1, 1)
								: new InjectionSelectDialog(psdata.ProjectAccessManager.Provider, (string) value,
								                            attr.Minimum, attr.Maximum, attr.Hint);

							// Any result other than OK keeps the previous value.
							if (wsed.ShowDialog(dialog) == System.Windows.Forms.DialogResult.OK)
								value = Strings.ToString<Injection>(dialog.SelectedInjections, n => n.Identifier, ";");
						}
						catch (Exception e)
						{
							// Errors are reported and editing ends with the previous value.
							MessageShowDialog.Show(null, "Ошибка получения данных хроматограмм", e);
						}
					}
				}
			}
			// The base editor returns the value it receives, so this hands back either the new or
			// the unchanged selection.
			return base.EditValue(context, provider, value);
		}
	}
}
