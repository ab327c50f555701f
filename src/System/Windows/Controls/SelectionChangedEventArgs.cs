/*
 * Routed event arguments for selection changes, carrying only the originating source.
 */
namespace System.Windows.Controls;

public class SelectionChangedEventArgs : RoutedEventArgs
{
	public SelectionChangedEventArgs(object originalSource) : base(originalSource)
	{
	}
}
