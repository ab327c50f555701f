/*
 * Contract for a layout's owner: it attaches a layout, awaits its load notification and reports
 * load state.
 */
using System.Threading.Tasks;

namespace WpfLayout.Blazor
{
    public interface ILayoutParent
    {
        void SetAttachedLayout(ILayout layout);

        Task NotifyLayoutLoaded(ILayout layout);

        bool IsLoaded { get; }
    }
}
