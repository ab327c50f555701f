/*
 * Tracks which context menu is being shown, with ContextMenu.Empty meaning none, re-rendering
 * after each change, and builds the menu's fixed-position style from its coordinates and the
 * shared grid z-index.
 */
using System;
using System.Windows.Controls;


namespace WpfLayout.Blazor;

public partial class ContextMenuPresenter
{
    public void SetCurrentMenu(ContextMenu contextMenu)
    {
        CurrentMenu = contextMenu;
        StateHasChanged();
    }

    public void ClearCurrentMenu()
    {
        var contextMenu = CurrentMenu;
        CurrentMenu = ContextMenu.Empty;
        contextMenu.IsOpen = false;
        StateHasChanged();
    }

    public bool IsDisplayingMenu => !ReferenceEquals(CurrentMenu, ContextMenu.Empty);

    public ContextMenu CurrentMenu { get; private set; } = ContextMenu.Empty;
    public ItemCollection Items => CurrentMenu.Items;


    /// <summary>
    /// With Left 10, Top 20 and z-index 5 this gives "position: fixed; left: 10px;top:
    /// 20px;z-index: 5;", because the trailing space is trimmed.
    /// </summary>
    public string Style => RawStyle.TrimEnd();

    public virtual string RawStyle => $"position: fixed; {Left}{Top}{ZIndex}";
    public string Left => $"left: {CurrentMenu.Left}px;";
    public string Top => $"top: {CurrentMenu.Top}px;";
    public string ZIndex => $"z-index: {Grid.GlobalZIndex}; ";
}
