/*
 * A layout container that also exposes the panel it sits in.
 */
using System.Windows.Controls;

namespace WpfLayout.Blazor
{
    public interface IPanelContent : ILayoutContainer
    {

        Panel ParentPanel { get; }
    }
}
