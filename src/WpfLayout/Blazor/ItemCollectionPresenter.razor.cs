using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Windows.Controls;

namespace WpfLayout.Blazor
{
    /// <summary>
    /// Menu panel that renders one level of menu items and hosts at most one nested presenter for
    /// the open submenu, passing itself as ParentPresenter so the child can report its bounds back.
    /// </summary>
    public class ItemCollectionPresenter : ComponentBase
    {

        public MenuItem SelectedMenuItem { get; private set; } = MenuItem.Empty;

        private ScreenSize ScreenSize = ScreenSize.Invalid;
        private RectBound MenuRect = RectBound.Invalid;
        private RectBound SubmenuRect = RectBound.Invalid;

        private bool IsOnRight;


        /// <summary>
        /// Called after every rebuild of the presenter.
        /// This method is also magic because it can be called at an arbitrary place in
        /// the rendering of the presenter, and it calculates the top offset for the open nested menu.
        /// </summary>
        public object RecalculateOpenMenus()
        {
            // Presumption: only the last open menu can be actually open. All other must be closed.
            // Otherwise this would be a VERY wierd thing to happen.
            MenuItem? mostNestedOpenMenu = null;
            // First pass only finds the open item with the highest OpenId; items are not touched
            // yet, so the second pass can close the rest against a settled winner.
            foreach (object item in Items)
            {
                if (item is MenuItem menuItem)
                {
                    if (menuItem.IsOpen)
                    {
                        if (mostNestedOpenMenu == null || mostNestedOpenMenu.OpenId < menuItem.OpenId)
                        {
                            mostNestedOpenMenu = menuItem;
                        }
                    }
                }
            }
            // Reset before the second pass so that, when nothing is open, IsNestedMenuOpen is
            // false and no nested presenter is rendered.
            SelectedMenuItem = MenuItem.Empty;

            // Running top offset in pixels: each menu item adds its Height and each separator adds
            // 1. With item heights 20 and 20 and a separator between them, an open third item gets
            // a top offset of 41.
            int y = 0;
            foreach (object item in Items)
            {
                if (item is MenuItem menuItem)
                {
                    if (menuItem.IsOpen)
                    {
                        if (menuItem == mostNestedOpenMenu)
                        {
                            mostNestedOpenMenu.SetTopOffset(y);
                            SelectedMenuItem = menuItem;
                        }
                        else
                        {
                            // Close other open menus. Shouldn't happen if there is only one open menu per one level.
                            menuItem.Close();
                        }
                    }
                    // Added for every item, open or not, so items after the open one still get the
                    // right offset.
                    y += menuItem.Height;
                }
                else if (item is Separator separator)
                {
                    y += 1;
                }
            }

            // An empty Items collection never takes focus.
            if (SelectedMenuItem == MenuItem.Empty && Items.Count > 0)
            {
                // No item of this presenter is open, so this presenter becomes the focused one.
                ContextMenuFocus.SetFocused(this);
            }
            // Returns null so it can sit inside AddContent during rendering and recalculate state
            // without emitting any markup.
            return(null);
        }

        /// <summary>
        /// We must know that we should render the new context menu with a ContextMenuTopOffset
        /// and the ContextMenuItem, which is basically the item that is open.
        /// We cannot trust its visibilty, because until the menu is closed, it stays open.
        /// </summary>
        public bool IsNestedMenuOpen => SelectedMenuItem != MenuItem.Empty;

        public string NestedMenuStyle => RawNestedMenuStyle.TrimEnd();

        public virtual string RawNestedMenuStyle
        {
            get
            {
                // Top comes from the selected item's offset, so this is only meaningful after
                // RecalculateOpenMenus has run in the current render.
                return $"position: absolute; {Top}{Left}";
            }
        }

        public string Top => $"top: {SelectedMenuItem.TopOffset}px;";
        public string Left => "left: 0;";

        [Inject] IJSRuntime? JSRuntime { get; set; }


        /// <summary>
        /// The rendered element of this presenter, captured while rendering.
        /// </summary>
        public ElementReference? Self { get; protected set; }
        /// <summary>
        /// Focus is requested only on the first render; later renders leave focus where the user
        /// put it.
        /// </summary>
        protected override void OnAfterRender(bool firstRender)
        {
            base.OnAfterRender(firstRender);
            if (firstRender)
                ForceFocus();
        }
        /// <summary>
        /// Does nothing before the element reference has been captured by BuildRenderTree.
        /// </summary>
        public void ForceFocus()
        {
            if (Self != null) {
                ElementReference self = Self.Value;
                // The focus task is discarded, so a failed focus call is not observed here.
                InvokeAsync(() => { _ = self.FocusAsync(); });
            }
        }

        public void OnBlur(FocusEventArgs args)
        {
            ContextMenuFocus.ClearFocused(this);
        }


        /// <summary>
        /// After the component renders it will post its bounds via the JS,
        /// but only if it is topmost component (the menu, not the submenu)
        /// </summary>
        /// <param name="firstRender">notice the magic: it's only when the component is rendered FIRST time.</param>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // Only the top-level presenter measures the screen and itself; nested presenters
                // just measure themselves and report to their parent.
                if (ParentPresenter == null)
                {
                    ScreenSize = await GetScreenSize();

                    MenuRect = await GetBounds();

                    // IsOnRight stays false if either JS call returned nothing, so submenus then
                    // open on the default side.
                    if (ScreenSize != ScreenSize.Invalid && MenuRect != RectBound.Invalid)
                    {
                        // True when the menu fits on screen and its left edge lies right of the
                        // horizontal space left over. With a 1000px screen and a 200px menu, an x
                        // above 400 counts as right.
                        IsOnRight = ScreenSize.width > (MenuRect.width) 
                                    && (MenuRect.x > (ScreenSize.width - MenuRect.width) / 2d);
                    }
                }
                else
                {
                    RectBound getBounds = await GetBounds();
                    ParentPresenter.SetSubmenuRect(getBounds);
                }
            }
        }

        /// <summary>
        /// Get the size of the HTML element.
        /// </summary>
        /// <returns>size of the HTML element in pixels</returns>
        public async Task<RectBound> GetBounds()
        {
            // Before the first render there is no element, so Invalid is returned without calling
            // into JS.
            if (!Self.HasValue)
            {
                return (RectBound.Invalid);
            }
            // Relies on a JS function named getBounds existing in the page; JSRuntime is injected
            // by the framework.
            RectBound? rectBound = await JSRuntime!.InvokeAsync<RectBound?>("getBounds", Self);
            return (rectBound ?? RectBound.Invalid);
        }

        /// <summary>
        /// Get the Browser size.
        /// </summary>
        /// <returns>the Browser size in pixels</returns>
        public async Task<ScreenSize> GetScreenSize()
        {
            ScreenSize? screenSize = await JSRuntime!.InvokeAsync<ScreenSize?>("getScreenSize");
            return (screenSize ?? ScreenSize.Invalid);
        }

        public string? SubmenuLeftOffset { get; private set; } = string.Empty;
        /// <summary>
        /// Called by a child presenter after its first render with the child's bounds.
        /// </summary>
        private void SetSubmenuRect(RectBound rect)
        {
            SubmenuRect = rect;
            // Cleared first so an invalid rect, or a menu not on the right, falls back to the
            // default position.
            SubmenuLeftOffset = string.Empty;
            if (SubmenuRect != RectBound.Invalid)
            {
                if (IsOnRight)
                {
                    // Shifts the submenu container left by both widths so it opens on the left of
                    // the menu. With a 200px menu and 150px submenu, this is left: -350px.
                    int submenuLeftOffset = -(int)(MenuRect.width + SubmenuRect.width);
                    string newSubmenuLeftOffset = $"left: {submenuLeftOffset}px; ";
                    // Re-renders only when the offset text changes, which stops a child-to-parent
                    // re-render loop.
                    if (SubmenuLeftOffset != newSubmenuLeftOffset)
                    {
                        SubmenuLeftOffset = newSubmenuLeftOffset;
                        InvokeAsync(StateHasChanged);
                    }
                }
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "itemcollection-menu-presenter");
            builder.AddAttribute(2, "tabindex", "-1");
            builder.AddAttribute(3, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, OnBlur));
            builder.AddElementReferenceCapture(4, value => Self = value);

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "itemcollection-menu-presenter-headers");
            // Must run before the items loop: it closes the extra open items and sets
            // SelectedMenuItem, which the loop and the nested block below read.
            builder.AddContent(7, RecalculateOpenMenus());
            foreach (object item in Items)
            {
                if (item is MenuItem menuItem)
                {
                    if (menuItem.IsOpen)
                    {
                        // Each branch uses its own region so the sequence numbers inside
                        // RenderMenuItemLine stay unique between the three call shapes.
                        builder.OpenRegion(8);
                        RenderMenuItemLine(builder, menuItem, "menuitem-line-open", isClickable: false, suppressMouseEvents: true, isArrowShown: true);
                        builder.CloseRegion();
                    }
                    else if (menuItem.HasItems)
                    {
                        builder.OpenRegion(9);
                        RenderMenuItemLine(builder, menuItem, "menuitem-line", isClickable: true, suppressMouseEvents: true, isArrowShown: true);
                        builder.CloseRegion();
                    }
                    else
                    {
                        builder.OpenRegion(10);
                        RenderMenuItemLine(builder, menuItem, "menuitem-line", isClickable: true, suppressMouseEvents: false, isArrowShown: false);
                        builder.CloseRegion();
                    }
                }
                else if (item is Separator)
                {
                    builder.OpenElement(11, "div");
                    builder.AddAttribute(12, "class", "menuitem-separator");
                    // Mouse events on a separator are swallowed so clicking it neither closes the
                    // menu nor reaches elements underneath.
                    builder.AddEventStopPropagationAttribute(13, "onmousedown", true);
                    builder.AddEventPreventDefaultAttribute(14, "onmousedown", true);
                    builder.AddEventStopPropagationAttribute(15, "onmouseup", true);
                    builder.AddEventPreventDefaultAttribute(16, "onmouseup", true);
                    builder.CloseElement();
                }
            }
            builder.CloseElement();

            builder.OpenElement(17, "div");
            // The relative wrapper carries the left shift from SetSubmenuRect; the nested div
            // inside is absolutely placed at the open item's top.
            builder.AddAttribute(18, "style", "position: relative; " + SubmenuLeftOffset);
            if (IsNestedMenuOpen)
            {
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "itemcollection-menu-nested");
                builder.AddAttribute(21, "style", NestedMenuStyle);
                builder.OpenComponent<ItemCollectionPresenter>(22);
                // Keyed by the open item, so a submenu opened straight from a sibling's is a new
                // presenter that reports its own bounds on its first render.
                builder.SetKey(SelectedMenuItem);
                builder.AddAttribute(23, nameof(Items), SelectedMenuItem.Items);
                builder.AddAttribute(24, nameof(ParentPresenter), this);
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Renders one line of a menu item: check mark or icon, header and, for submenus, the arrow.
        /// </summary>
        private void RenderMenuItemLine(RenderTreeBuilder builder, MenuItem menuItem, string lineClass, bool isClickable, bool suppressMouseEvents, bool isArrowShown)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", lineClass);
            if (isClickable)
            {
                builder.AddAttribute(2, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, menuItem.OnMouseDown));
            }
            if (suppressMouseEvents)
            {
                builder.AddEventStopPropagationAttribute(3, "onmousedown", true);
                builder.AddEventPreventDefaultAttribute(4, "onmousedown", true);
                builder.AddEventStopPropagationAttribute(5, "onmouseup", true);
                builder.AddEventPreventDefaultAttribute(6, "onmouseup", true);
            }

            // A check mark wins over an icon when both are set.
            if (menuItem.IsChecked || menuItem.HasIcon)
            {
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", menuItem.IsChecked ? "menuitem-check" : "menuitem-icon");
                builder.OpenElement(9, "img");
                if (menuItem.IsChecked)
                {
                    builder.AddAttribute(10, "src", "check.png");
                }
                else
                {
                    builder.AddAttribute(11, "src", menuItem.Icon);
                }
                builder.AddAttribute(12, "alt", menuItem.Header);
                builder.AddAttribute(13, "width", "16");
                builder.AddAttribute(14, "height", "16");
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                // Placeholder keeps headers lined up with items that show a check or icon.
                builder.AddMarkupContent(15, "<div class=\"menuitem-no-check-or-icon\"></div>");
            }

            builder.OpenElement(16, "span");
            builder.AddAttribute(17, "class", menuItem.IsEnabled ? "menuitem-header" : "menuitem-header-disabled");
            builder.AddContent(18, menuItem.Header);
            builder.CloseElement();
            if (isArrowShown)
            {
                // The disabled class only changes how the arrow looks; clickability is decided by
                // the caller's arguments.
                builder.AddMarkupContent(19, menuItem.IsEnabled
                    ? " <span class=\"menuitem-right-arrow\">►</span>"
                    : " <span class=\"menuitem-right-arrow-disabled\">►</span>");
            }

            builder.CloseElement();
        }

        [Parameter]
        public ItemCollectionPresenter? ParentPresenter { get; set; }

        [Parameter]
        public ItemCollection Items { get; set; } = new ItemCollection();

    }
}
