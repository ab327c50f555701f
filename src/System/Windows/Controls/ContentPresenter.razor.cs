/*
 * Renders the content of the nearest enclosing ContentControl or control template host, which it
 * finds by walking up the parent chain. The content appears either as text in a span or through a
 * data template named by ContentTemplateKey. The presenter has no bindings of its own, resolves
 * its template only by key and only once, and passes its own DataContext, not the content, to the
 * template host. Loaded notice waits for its render and, when it is templated and visible, for the
 * template host to call NotifyTemplateLoaded.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using WpfLayout;
using WpfLayout.Blazor;

namespace System.Windows.Controls
{
    public class ContentPresenter : FrameworkElement, IDataTemplateParent, ILayoutSource
    {
        [CascadingParameter]
        public override IFrameworkElementParent? Parent { get; set; }

        [Parameter]
        public string ContentTemplateKey { get; set; } = string.Empty;

        bool IsRendered;
        bool IsLoaded;
        /// <summary>
        /// Guards InitTemplateResources so the resource lookup runs once even if it is called
        /// again.
        /// </summary>
        bool IsTemplateInitialized;

        protected override async Task OnFirstInit()
        {
            InitTemplateResources();
            await FirstInit(Parent);
        }

        protected override void NotifyThisElementLoaded()
        {
            IsRendered = true;
            NotifyWhenLoaded();
        }

        private void NotifyWhenLoaded()
        {
            if (!IsLoaded && IsRendered)
            {
                // An invisible presenter renders nothing, so no template host will ever attach;
                // counting it as loaded keeps the notice from waiting forever.
                if (!HasTemplate || AttachedContentTemplateHost is not null || !IsVisible)
                {
                    IsLoaded = true;
                    base.NotifyThisElementLoaded();
                }
            }
        }

        // DisplayType => FrameworkElement
        protected override string DisplayType { get => string.Empty; }

        // Contains content of its parent ContentControl element
        public object? Content
        {
            get
            {
                // Walks up the parent chain to the nearest ContentControl or control template host
                // and returns its content. It stops with null at anything it does not know.
                object? obj = Parent;
                // Plain elements, items-control content and panel content are stepped through via
                // their parent links. Example: presenter, then a panel child, then its panel, then
                // a ContentControl returns that control's Content.
                while (obj is not null)
                {
                    if (obj is ContentControl cc)
                        return cc.Content;
                    else if (obj is FrameworkElement fe)
                        obj = fe.Parent;
                    else if (obj is IItemsControlContent ic)
                        obj = ic.ParentControl;
                    else if (obj is IPanelContent ec)
                        obj = ec.ParentPanel;
                    else if (obj is IControlTemplateHost ch)
                        return ch.Content;
                    else
                        return null;
                }
                return null;
            }
        }

        // Template data for host

        // Template dictionary
        // Content = Parent.Content
        // HasTemplate = true
        // ContentTemplateKey = thingy like "SystemsSearchableTreeViewContentTemplateKey"

        // Resolved template resource
        DataTemplate? ResolvedContentTemplate;

        /// <summary>
        /// Depends on the key alone, so a keyed presenter renders its template even when Content is
        /// null.
        /// </summary>
        public bool HasTemplate => ContentTemplateKey.Length > 0;
        public void InitTemplateResources() // invoke while parsing
        {
            if (IsTemplateInitialized) return;
            IsTemplateInitialized = true;

            // Throws when the key is missing or names something that is not a DataTemplate, so a
            // bad key fails during first init.
            if (HasTemplate)
                ResolvedContentTemplate = ResourceTree.FindResource(Parent, ContentTemplateKey) as DataTemplate ?? throw new NullReferenceException($"Invalid data template resource key {ContentTemplateKey}");
        }
        public Type ContentTemplateHostType => ResolvedContentTemplate?.Layout ?? throw new NullReferenceException($"Invalid data template host type (Id={Id}).");
        /// <summary>
        /// A new dictionary is built on each read, so every render passes the current DataContext.
        /// </summary>
        public Dictionary<string, object> ContentParameterDictionary => new()
        {
            { "Parent", this },
            { "DataContext", DataContext }
        };

        IDataTemplateHost? AttachedContentTemplateHost;

        public void NotifyTemplateLoaded(IDataTemplateHost dataTemplateHost)
        {
            AttachedContentTemplateHost = dataTemplateHost;
            NotifyWhenLoaded();
        }

        public bool FindChildByName(string name, out FrameworkElement? child)
        {
            if (AttachedContentTemplateHost is not null && SelectorTools.FindChildByName(AttachedContentTemplateHost.Root, name, out child))
                return true;

            child = null;
            return false;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // When not visible nothing is emitted, not even the div, so Self is not captured.
            if (!IsVisible)
                return;

            // The template branch is wrapped in a styled div; the text branch is a bare span
            // without FrameworkStyle. No key is set, so the template host is reused across
            // renders.
            if (HasTemplate)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "style", FrameworkStyle);
                builder.AddElementReferenceCapture(2, value => Self = value);
                builder.OpenComponent<DynamicComponent>(3);
                builder.AddAttribute(4, "Type", ContentTemplateHostType);
                builder.AddAttribute(5, "Parameters", ContentParameterDictionary);
                builder.CloseComponent();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(6, "span");
                builder.AddContent(7, Content);
                builder.CloseElement();
            }
        }
    }
}
