/*
 * Reports whether a layout container is currently hidden.
 */
namespace WpfLayout.Blazor
{
    public interface ILayoutContainer
    {
        bool IsHidden { get; }
    }
}
