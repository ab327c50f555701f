using Microsoft.AspNetCore.Components;

namespace WpfLayout.Blazor
{
    /// <summary>
    /// Read-only here. The shown way to attach a layout is ILayoutParent.SetAttachedLayout.
    /// </summary>
    public interface ILayoutComponentSingle
    {
        /// <summary>
        /// Gets a Layout attached by either Window content or WindowContainer
        /// </summary>
        ILayout AttachedLayout { get; }
    }
}
