/*
 * Holds the layout parent, current view and data context of one layout. The parent and view may be
 * replaced, with UpdateView doing the same as setting View, while the data context is fixed at
 * construction.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.CompilerServices;
using Microsoft.AspNetCore.Components.Rendering;

namespace WpfLayout.Blazor
{
    internal class LayoutContext
    {
        public LayoutContext(ILayoutParent layoutParent, LayoutView view, object dataContext)
        {
            LayoutParent = layoutParent;
            View = view;
            DataContext = dataContext;
        }

        public ILayoutParent LayoutParent { get; set; }

        public LayoutView View { get; set; }

        public object DataContext { get; }

        public void UpdateView(LayoutView updatedView)
        {
            View = updatedView;
        }
    }
}
