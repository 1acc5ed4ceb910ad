/*
 * Data shapes for UI commands and menus. Every item has an Id, Description and Icon. A command
 * adds an enabled flag, true by default, and parameters that carry a value plus a type name. Menu
 * items nest recursively.
 */
namespace Rennodex.Panel3.Model.Commands;

public class CommandParameterProxy : UiItemBaseProxy
{
    public object? Value { get; set; }
    public string? ValueType { get; set; }
}

public class CommandProxy : UiItemBaseProxy
{
    public bool IsEnabled { get; set; }  = true;
    public CommandParameterProxy[]? Parameters { get; set; }
}

public class MenuItemProxy : UiItemBaseProxy
{
    public bool IsCheckable { get; set; }
    public bool IsChecked { get; set; }
    /// <summary>
    /// Starts empty, so code walking the menu tree needs no null check.
    /// </summary>
    public List<MenuItemProxy> SubItems { get; set; } = [];
}

public class MenuProxy : MenuItemProxy
{
    
}

public class UiItemBaseProxy 
{
    public string? Id { get; set; }
    public string? Description { get; set; }
    public string? Icon { get; set; }
}
