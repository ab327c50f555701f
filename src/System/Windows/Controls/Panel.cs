/*
 * Base for the layout panels: it holds the background brush and turns it into an inline style,
 * counts outstanding child loads so the loaded notification waits for them, and walks the parent
 * chain to find the panel hosting an element. The background can be seeded by BackgroundColor or
 * BackgroundFallbackValue only during first initialization. After that, only WriteBackground, the
 * binding's write target, changes it.
 */
using System.Collections.Generic;
using System.Windows.Media;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using WpfLayout;
using WpfLayout.Blazor;

namespace System.Windows.Controls
{
    public abstract class Panel : FrameworkElement
    {
        private System.Windows.Media.Brush BackgroundField = System.Windows.Media.Brushes.Transparent;

        [Parameter]
        public string BackgroundColor
        {
            set
            {
                InitBackgroundField(SolidColorBrush.FromString(value));
            }
        }

        [Parameter]
        public Brush BackgroundFallbackValue
        {
            set
            {
                InitBackgroundField(value);
            }
        }

        /// <summary>
        /// Seeding is ignored once first initialization is over, so re-applied parameters cannot
        /// overwrite a value set through the binding.
        /// </summary>
        private void InitBackgroundField(Brush value)
        {
            if (IsFirstInit)
                BackgroundField = value;
        }

        public List<FrameworkElement> Children { get; } = new List<FrameworkElement>();
                
        public Binding<Brush> BackgroundBindingResolved { get; set; } = Binding<Brush>.None;
        [Parameter]
        public string BackgroundBinding { get; set; } = string.Empty;
        public Brush Background
        {
            get
            {
                return BackgroundField;
            }
        }

        public Brush ReadBackground()
        {
            return BackgroundField;
        }

        /// <summary>
        /// Re-renders only when a different brush arrives, so repeated binding updates with the
        /// same brush cause no render.
        /// </summary>
        public void WriteBackground(Brush value)
        {
            if (BackgroundField != value)
            {
                BackgroundField = value;
                TaskDispatcher.StateHasChangedAsync(this);
            }
        }

        /// <summary>
        /// The text that shall be used as an inline style in an HTML-tag.
        /// </summary>
        public override string RawStyle
        {
            get
            {
                return $"{BackgroundString}" + base.RawStyle;
            }
        }

        protected virtual string BackgroundString
        {
            get
            {
                // A brush equal to ControlTools.DefaultGray emits no background rule.
                if (Background == ControlTools.DefaultGray)
                    return string.Empty;

                return $"background-color: {Background}; ";
            }
        }
        
        public bool IsHidden
        {
            get
            {
                if (Visibility == Visibility.Hidden)
                    return true;

                // The panel also counts as hidden when a layout container parent reports itself
                // hidden, which may in turn consult its own parent.
                if (Parent is ILayoutContainer layoutContainer && layoutContainer.IsHidden)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Children added but not yet loaded; AddChild raises it and NotifyChildLoaded lowers it.
        /// </summary>
        public int LoadCount;
        public bool IsRendered;

        public void AddChild(FrameworkElement child)
        {
            Children.Add(child);
            LoadCount++;
        }

        public void NotifyChildLoaded()
        {
            LoadCount--;
            NotifyWhenLoaded();
        }

        protected override void NotifyThisElementLoaded()
        {
            IsRendered = true;
            NotifyWhenLoaded();
        }

        /// <summary>
        /// Forwards the loaded notification only after this panel has rendered and every added
        /// child has reported. For example, two added children mean two NotifyChildLoaded calls
        /// must come first. It fires again whenever both conditions hold after either event.
        /// </summary>
        private void NotifyWhenLoaded()
        {
            if (IsRendered && LoadCount == 0)
                base.NotifyThisElementLoaded();
        }

        /// <summary>
        /// Climbs through elements, items-control content, panel content and popup parts until it
        /// meets a TContent, then returns that content's panel as TPanel, or null if that panel is
        /// another type. Any other kind of parent ends the search with null.
        /// </summary>
        public static TPanel? GetParentPanelContent<TPanel, TContent>(FrameworkElement element) where TPanel : Panel where TContent : IPanelContent
        {
            object? parent = element.Parent;

            while (parent is not null)
            {
                if (parent is TContent panelContainer)
                    return panelContainer.ParentPanel as TPanel;
                else if (parent is FrameworkElement fe)
                    parent = fe.Parent;
                else if (parent is IItemsControlContent ic)
                    parent = ic.ParentControl;
                else if (parent is IPanelContent pc)
                    parent = pc.ParentPanel;
                else if (parent is PopupPart pp)
                    parent = pp.ParentPopupButton;
                else
                    parent = null;
            }

            return default(TPanel);
        }

        /// <summary>
        /// Empty here; each concrete panel renders its own markup.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
        }
    }
}
