/*
 * Holds a popup menu's item tree and its target element, and opens or closes it through IsOpen.
 * Opening with a target wires OnMenuItemClick into every MenuItem at any depth and asks the target
 * to show this menu. Closing hides it on the target and closes each top-level item, which closes
 * its own children. A static counter hands out rising open ids that MenuItem stores to mark an
 * open submenu.
 */
using System.Diagnostics;
using WpfLayout.Blazor;

namespace System.Windows.Controls;

public class ContextMenu
{
	#region Log -----------------------------------------------------------------------------------

	public static bool EnableLog;

	/// <summary>
	/// Conditional on DEBUG, so other builds drop these calls, argument building included;
	/// EnableLog then gates output at run time.
	/// </summary>
	[Conditional("DEBUG")]
	public static void Log(string message)
	{
		if (EnableLog)
		{
			Console.WriteLine("Context Menu - " + message);
		}
	}

	#endregion ------------------------------------------------------------------------------------

	#region Life Cycle ----------------------------------------------------------------------------

	public static readonly ContextMenu Empty = new()
	{
		Visibility = Visibility.Collapsed
	};

	#endregion ------------------------------------------------------------------------------------

	#region Properties ----------------------------------------------------------------------------

	public ItemCollection Items { get; set; } = new ItemCollection();

	public Visibility Visibility { get; set; }
	public object DataContext { get; set; }

	public Controls.Primitives.PlacementMode Placement { get; set; }

	public FrameworkElement PlacementTarget { get; set; }

	public void Attach(FrameworkElement target)
	{
		PlacementTarget = target;
	}

	public void Detach(FrameworkElement target)
	{
		// Clears the target only when it is this exact object, so detaching an element that was
		// already replaced leaves the newer attachment in place.
		if (ReferenceEquals(PlacementTarget, target))
		{
			PlacementTarget = null;
		}
	}

	public bool IsOpen
	{
		get
		{
			return IsOpenInternal;
		}

		set
		{
			if (IsOpenInternal != value)
			{
				IsOpenInternal = value;

				if (IsOpenInternal)
				{
					// With no target, opening only flips the flag: no handlers are installed and
					// nothing is shown.
					if (PlacementTarget is not null)
					{
						InstallClickHandler(Items);

						PlacementTarget.ShowMenu(this);
					}
				}
				else
				{
					if (PlacementTarget is not null)
					{
						PlacementTarget.HideMenu();
					}

					Items.CloseAll();
				}
			}
		}
	}
	private bool IsOpenInternal;

	public void SetTopLeftCoordinates(int top, int left)
	{
		Top  = top;
		Left = left;
	}

	public int Top { get; private set; }
	public int Left { get; private set; }

	#endregion ------------------------------------------------------------------------------------

	#region Methods -------------------------------------------------------------------------------

	public static long GetOpenId()
	{
		// The first id is 1, so 0 stays free for MenuItem's closed state.
		LastOpenId++;

		return LastOpenId;
	}

	private static long LastOpenId;


	private void InstallClickHandler(ItemCollection items)
	{
		foreach (var child in items)
		{
			if (child is MenuItem item)
			{
				// Removing before adding keeps one subscription per item however often the menu
				// reopens.
				item.Click -= OnMenuItemClick;
				item.Click += OnMenuItemClick;

				InstallClickHandler(item.Items);
			}
		}
	}

	private void OnMenuItemClick(object sender, RoutedEventArgs args)
	{
		if (args.OriginalSource is MenuItem item)
		{
			Input.RoutedCommand command = item.Command;

			if (command is not null && PlacementTarget is not null)
			{
				// A null CommandParameter is passed on as an empty string.
				var eventArgs = new Input.ExecutedRoutedEventArgs(PlacementTarget, item.CommandParameter ?? string.Empty);

				CommandBindingTree.Trigger(PlacementTarget, command.Key, eventArgs);
			}
		}
	}

	#endregion ------------------------------------------------------------------------------------
}
