/*
 * A plain menu entry, not a component, that holds a header, icon, command and nested Items. A
 * press on an enabled entry with children opens its submenu by taking a fresh ContextMenu open id.
 * A press on an enabled leaf resets ContextMenuFocus and raises Click, which ContextMenu handles
 * to run the entry's command. Close clears the open state and offset, then recurses into the
 * children.
 */
using Microsoft.AspNetCore.Components.Web;
using WpfLayout.Blazor;

namespace System.Windows.Controls;

public class MenuItem
{
	#region Life Cycle ----------------------------------------------------------------------------

	public static readonly MenuItem Empty = new()
	{
		Visibility = Visibility.Collapsed
	};

	#endregion ------------------------------------------------------------------------------------

	#region Properties ----------------------------------------------------------------------------

	public ItemCollection Items { get; set; } = new ItemCollection();
	public bool           IsEnabled { get; set; } = true;

	public string Header
	{
		get;
		set;
	} = string.Empty;

	public int FontSize
	{
		get;
		set;
	} = 12;

	public string Icon
	{
		get;
		set;
	} = string.Empty;

	public Visibility Visibility { get; set; }
	public object DataContext { get; set; }
	public Input.RoutedCommand Command { get; set; }
	public object CommandParameter { get; set; }

	public bool HasItems => (Items.Count > 0);

	public bool IsChecked { get; set; }

	public bool HasIcon => (Icon.Length > 0);

	public ToolTip ToolTip { get; set; }

	/// <summary>
	/// Int32.MinValue marks an offset that has not been set yet; Close restores it.
	/// </summary>
	public int TopOffset { get; private set; } = Int32.MinValue;

	public string Tag { get; set; }

	public bool IsOpen => (OpenId > 0);
	public long OpenId { get; set; }

	public void Close()
	{
		OpenId    = 0;
		TopOffset = Int32.MinValue;

		Items.CloseAll();
	}

	public event ClickHandler Click;

	protected void NotifyClick()
	{
		if (Click is not null)
		{
			Click(this, new RoutedEventArgs(this));
		}
	}

	public delegate void ClickHandler(object sender, RoutedEventArgs e);

	/// <summary>
	/// Row height follows font size: the default 12 gives 16.
	/// </summary>
	public int Height => FontSize + 4;

	public void SetTopOffset(int topOffset)
	{
		TopOffset = topOffset;
	}

	public virtual void OnMouseDown(MouseEventArgs args)
	{
		// A disabled entry ignores the press entirely: no submenu opens and no Click is raised.
		if (!IsEnabled)
		{
			return;
		}

		if (Items.Count > 0)
		{
			// Each open takes a new, higher id, so a submenu opened later carries a larger OpenId
			// than those opened before it.
			OpenId = ContextMenu.GetOpenId();
		}
		else
		{
			ContextMenuFocus.Reset();

			NotifyClick();
		}
	}

	#endregion ------------------------------------------------------------------------------------
}
