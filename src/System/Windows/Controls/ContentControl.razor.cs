/*
 * Shows one content object inside a div, either as plain text in a span or through a data template
 * that a DynamicComponent renders. First initialization resolves the template, builds one-way
 * bindings for content and foreground, pushes their source values in, and only then marks first
 * init as completed. Later content changes arrive through WriteContent, which re-picks the
 * template by runtime type when no key is set, bumps ContentKey and requests a render. The loaded
 * notice waits for this element's own render and, for templated content, also for the template
 * host to report back through NotifyTemplateLoaded.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Windows.Media;
using WpfLayout;
using WpfLayout.Blazor;

namespace System.Windows.Controls
{
    public class ContentControl : ControlElement, IDataTemplateParent, ILayoutSource
    {
        [CascadingParameter]
        public override IFrameworkElementParent? Parent { get; set; }

        [Parameter] public string ContentBinding { get; set; } = string.Empty;
        [Parameter] public string ContentTemplateKey { get; set; } = string.Empty;
        [Parameter] public string FontFamily { get; set; } = string.Empty;
        [Parameter] public string FontStyle { get; set; } = string.Empty;
        [Parameter] public string FontWeight { get; set; } = string.Empty;
        [Parameter] public string ForegroundBinding { get; set; } = string.Empty;

        /// <summary>
        /// Takes effect only while IsFirstInit is true; parameter sets after that are dropped, so
        /// runtime content changes must go through WriteContent.
        /// </summary>
        [Parameter] public object ContentFallbackValue { set => InitContentField(value); }
        [Parameter] public int FontSize { get; set; }
        /// <summary>
        /// The string is parsed into a brush and goes through the same first-init-only path as
        /// ForegroundFallbackValue, so if both are given, the setter that runs last during first
        /// init wins.
        /// </summary>
        [Parameter] public string ForegroundColor { set => InitForegroundField(SolidColorBrush.FromString(value)); }
        [Parameter] public Brush ForegroundFallbackValue { set => InitForegroundField(value); }

        public Binding<object> ContentBindingResolved { get; set; } = Binding<object>.None;
        public Binding<Brush> ForegroundBindingResolved { get; set; } = Binding<Brush>.None;

        bool IsRendered;
        bool IsLoaded;

        public ContentControl()
        {
            // One dictionary serves as the DynamicComponent Parameters for the whole lifetime.
            // InitContentField and WriteContent overwrite its DataContext entry in place, so the
            // template host always gets the current content as its DataContext.
            ContentParameterDictionary = new Dictionary<string, object>
            {
                { "Parent", this },
                { "DataContext", null },
            };
        }

        protected override async Task OnFirstInit()
        {
            // Runs before any binding exists, so only ContentTemplateKey or a fallback content
            // value can pick the template at this point.
            InitTemplateResources();

            await FirstInit(Parent);
            ContentBindingResolved = await BindingTree.ParsedBinding<object>(Parent, DataContext, ContentBinding, WriteContent, ReadContent, Binding<object>.OneWay, "ContentControl.Content");
            ForegroundBindingResolved = await BindingTree.ParsedBinding<Brush>(Parent, DataContext, ForegroundBinding, WriteForeground, ReadForeground, Binding<Brush>.OneWay, "TextBlock.Foreground");

            // Pulls the bound source values in on the renderer's dispatcher, so content and
            // foreground hold real data before first init is reported complete.
            await InvokeAsync(() => BindingTree.UpdatePropertyFromSource(ContentBindingResolved));
            await InvokeAsync(() => BindingTree.UpdatePropertyFromSource(ForegroundBindingResolved));

            // The override below is empty, so completion is signalled only here, after both
            // bindings are resolved and applied.
            base.SetIsFirstInitCompleted();
        }

        /// <summary>
        /// Left empty so that calls through the virtual method do nothing; OnFirstInit calls the
        /// base version itself at the right moment.
        /// </summary>
        protected override void SetIsFirstInitCompleted()
        {
        }

        protected override void NotifyThisElementLoaded()
        {
            IsRendered = true;
            NotifyWhenLoaded();
        }

        private void NotifyWhenLoaded()
        {
            // IsLoaded makes the base notice fire at most once. Example: templated content renders
            // first, nothing fires; the host then calls NotifyTemplateLoaded, and the check passes
            // and fires.
            if (!IsLoaded && IsRendered)
            {
                // With templated content, rendering alone is not enough: the template host must
                // have attached. Content shown as plain text has no template and is loaded once
                // rendered.
                if (AttachedContentTemplateHost is not null || !HasContent || !HasTemplate)
                {
                    IsLoaded = true;
                    base.NotifyThisElementLoaded();
                }
            }
        }

        // Content {get{} set{}}
        // ┌ ContentField
        // └ init: InitContentField(value)
        //   - sets ContentField if IsFirstInit

        // Content {get{} set{}}
        object? ContentField = null;

        /// <summary>
        /// Also mirrors the value into the template DataContext, so a fallback object reaches the
        /// template host from the first render.
        /// </summary>
        void InitContentField(object? value)
        {
            if (IsFirstInit)
            {
                ContentField = value;
                ContentParameterDictionary["DataContext"] = value;
            }
        }

        public object? Content => ContentField;

        public object? ReadContent() => ContentField;

        public void WriteContent(object? value)
        {
            // The operands are typed object, so this is reference equality; a boxed number written
            // twice counts as a change and still re-renders.
            if (ContentField != value)
            {
                ContentField = value;
                ContentParameterDictionary["DataContext"] = value;

                // An explicit key keeps the template fixed. Otherwise a non-string object needs a
                // template registered for its runtime type, or this throws; strings and null fall
                // back to plain span text.
                if (ContentTemplateKey.Length <= 0)
                {
                    if (Content is not null and not string)
                    {
                        Type contentType = Content.GetType();
                        ResolvedContentTemplate = ResourceTree.FindResourceByType(Parent, contentType) as DataTemplate ?? throw new NullReferenceException($"Data template for type {contentType} not found.");
                    }
                    else ResolvedContentTemplate = null;
                }

                // The new number becomes the key of the DynamicComponent, so Blazor drops the old
                // template host and creates a fresh one instead of only passing new parameters to
                // it.
                ContentKey++;
                TaskDispatcher.StateHasChangedAsync(this);
            }
        }

        public Dictionary<string, object> ContentParameterDictionary { get; }
        public int ContentKey { get; private set; }

        // Foreground {get{} set {}}
        // ┌ ForegroundField
        // └ init: InitForegroundField(value)
        //   - sets ForegroundField if IsFirstInit

        // Foreground {get{} set {}}
        Brush? ForegroundField = Brushes.Black;

        void InitForegroundField(Brush? value)
        {
            if (IsFirstInit)
                ForegroundField = value;
        }

        public Brush? Foreground => ForegroundField;

        public Brush? ReadForeground() => ForegroundField;

        public void WriteForeground(Brush? value)
        {
            // The brush is compared by reference; an equal but distinct brush instance still
            // triggers a render.
            if (ForegroundField != value)
            {
                ForegroundField = value;
                TaskDispatcher.StateHasChangedAsync(this);
            }
        }

        // DisplayType => FrameworkElement
        protected override string DisplayType => string.Empty;

        // Template data for host

        // Template dictionary
        // HasTemplate = ResolvedTemplate is not null
        // ContentTemplateKey = thingy like "BaseTemplateKey"

        // Resolved template resource
        DataTemplate? ResolvedContentTemplate;

        public bool HasTemplate => ResolvedContentTemplate is not null;
        /// <summary>
        /// A key takes precedence and must resolve to a DataTemplate, or this throws. Without a
        /// key, the choice uses the same type lookup as WriteContent.
        /// </summary>
        public void InitTemplateResources() // invoke while parsing
        {
            if (ContentTemplateKey.Length > 0)
            {
                ResolvedContentTemplate = ResourceTree.FindResource(Parent, ContentTemplateKey) as DataTemplate ?? throw new NullReferenceException($"Invalid data template resource key {ContentTemplateKey}");
                return;
            }

            if (Content is not null and not string)
            {
                Type contentType = Content.GetType();
                ResolvedContentTemplate = ResourceTree.FindResourceByType(Parent, contentType) as DataTemplate ?? throw new NullReferenceException($"Data template for type {contentType} not found.");
            }
            else ResolvedContentTemplate = null;
        }

        public bool HasContent => Content is not null;
        /// <summary>
        /// Valid only when HasTemplate is true; BuildRenderTree reads it only inside that branch.
        /// </summary>
        public Type ContentTemplateHostType => ResolvedContentTemplate?.Layout ?? throw new NullReferenceException($"Invalid data template host type (Id={Id}).");

        IDataTemplateHost? AttachedContentTemplateHost;

        /// <summary>
        /// Called by the template host once it has loaded; it records the host and retries the
        /// loaded check.
        /// </summary>
        public void NotifyTemplateLoaded(IDataTemplateHost dataTemplateHost)
        {
            AttachedContentTemplateHost = dataTemplateHost;
            NotifyWhenLoaded();
        }

        /// <summary>
        /// Searches only the attached template host's tree, so before the host attaches, or for
        /// text content, it returns false and null.
        /// </summary>
        public bool FindChildByName(string name, out FrameworkElement? child)
        {
            if (AttachedContentTemplateHost is not null && SelectorTools.FindChildByName(AttachedContentTemplateHost.Root, name, out child))
                return true;

            child = null;
            return false;
        }

        /// <summary>
        /// The outer div is always emitted with its style and element reference. Inside it goes the
        /// template host, the text span, or nothing when Content is null.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", FrameworkStyle);
            builder.AddElementReferenceCapture(2, value => Self = value);

            if (HasContent)
            {
                if (HasTemplate)
                {
                    builder.OpenComponent<DynamicComponent>(3);
                    builder.AddAttribute(4, "Type", ContentTemplateHostType);
                    builder.AddAttribute(5, "Parameters", ContentParameterDictionary);
                    builder.SetKey(ContentKey);
                    builder.CloseComponent();
                }
                else
                {
                    builder.OpenElement(6, "span");
                    builder.AddContent(7, Content);
                    builder.CloseElement();
                }
            }

            builder.CloseElement();
        }
    }
}
