/*
 * Renders the button as an outer relative grid div containing one visual variant, tested in this
 * order: control template, text Content, bound image, image key without a disabled image, disabled
 * image pair, enabled image. File-dialog variants embed a Blazor InputFile whose change event goes
 * to OnFileSelected. Ordinary clicks go through OnButtonClick, which runs OnClick and then
 * TriggerCommand. The helper methods open regions, so their sequence numbers start at 0 regardless
 * of where they are called. After whichever variant is chosen, a ContextMenuPresenter is appended
 * and captured into MenuPresenter.
 */
using System.Windows;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using WpfLayout.Blazor;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;

namespace System.Windows.Controls
{
    public partial class Button
    {
        /// <summary>
        /// OnFirstInit adds a handler resolved from the GotFocusEvent name to this event.
        /// </summary>
        public event RoutedEventHandler GotFocus;
        /// <summary>
        /// The browser's FocusEventArgs is discarded; only the native buttons in the text and image
        /// variants wire onfocus to this.
        /// </summary>
        protected void OnGotFocus(FocusEventArgs args) { NotifyGotFocus(); }
        protected void NotifyGotFocus() { GotFocus?.Invoke(this, new RoutedEventArgs(this)); }

        /// <summary>
        /// A click opens the button's context menu, when it has one, and runs its command.
        /// </summary>
        private async Task OnButtonClick(MouseEventArgs args) { OnClick(args); await TriggerCommand(); }

        /// <summary>
        /// Template takes priority over Content, and ImageBinding takes priority over ImageKey.
        /// ResolvedImageResource and ResolvedDisabledImageResource throw when their key finds no
        /// BitmapImage, so the image branches need valid keys.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "position: relative; display: grid; justify-items: stretch; align-items: stretch; " + FrameworkStyle);
            builder.AddElementReferenceCapture(2, value => Self = value);

            if (HasTemplate)
            {
                if (IsFileButton)
                {
                    // File button with a template: the InputFile and the template host share grid
                    // cell 1/1. The input sits above (z-index 2) but is nearly invisible and
                    // ignores pointer events. Clicks land on the template div below, and
                    // ForwardClick relays them to the input by id.
                    builder.OpenElement(3, "div");
                    builder.AddAttribute(4, "style", "display: grid; justify-items: stretch; align-items: stretch; ");
                    builder.OpenElement(5, "div");
                    builder.AddAttribute(6, "id", "custom-file-button-enabled");
                    builder.AddAttribute(7, "style", "grid-column: 1; grid-row: 1; box-sizing: border-box; display: grid; justify-items: stretch; align-items: stretch; z-index: 2; opacity: 0.01; pointer-events: none; " + FontString);
                    AddInputFile(builder, 8, "custom-input-enabled");
                    builder.OpenElement(9, "label");
                    // The label's target id must match the id AddInputFile gives the input, so
                    // both use ButtonUniqueId with the same prefix.
                    builder.AddAttribute(10, "for", ButtonUniqueId("custom-input-enabled"));
                    builder.AddAttribute(11, "style", "pointer-events: none; ");
                    builder.AddContent(12, "*");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.OpenElement(13, "div");
                    builder.AddAttribute(14, "style", "grid-column: 1; grid-row: 1; z-index: 1; pointer-events: auto; ");
                    builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ForwardClick));
                    AddTemplateHost(builder, 16);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(17, "div");
                    // A template without a file dialog needs only this wrapper div to turn clicks
                    // into OnButtonClick.
                    builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnButtonClick));
                    AddTemplateHost(builder, 19);
                    builder.CloseElement();
                }
            }
            else if (IsTextContent)
            {
                if (IsFileButton)
                {
                    // The enabled and disabled forms use different sequence numbers (21 and 20).
                    // Blazor's diff therefore treats them as different frames and replaces the
                    // input when IsDisabled flips, rather than patching it.
                    if (IsDisabled)
                    {
                        AddTextFileButton(builder, 20, "custom-file-button-disabled", "custom-input-disabled");
                    }
                    else
                    {
                        AddTextFileButton(builder, 21, "custom-file-button-enabled", "custom-input-enabled");
                    }
                }
                else
                {
                    builder.OpenElement(22, "button");
                    builder.AddAttribute(23, "type", "button");
                    builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnButtonClick));
                    builder.AddAttribute(25, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, OnGotFocus));
                    builder.AddAttribute(26, "style", "width: 100%; height: 100%; pointer-events: visible; " + FontString);
                    // Blazor omits a boolean attribute whose value is false, so the button is
                    // disabled only while IsDisabled is true.
                    builder.AddAttribute(27, "disabled", IsDisabled);
                    builder.AddContent(28, Content);
                    builder.CloseElement();
                }
            }
            else if (IsImageBinding)
            {
                // Image is the field WriteImage updates from the binding, so a source change
                // rerenders this with the new URL.
                AddImageButton(builder, 29, Image, true);
            }
            else if (IsSimpleImage)
            {
                AddImageButton(builder, 30, ResolvedImageResource, true);
            }
            else if (IsDisabled)
            {
                builder.OpenElement(31, "div");
                // BackgroundColor yields Transparent whenever IsDisabled is true.
                builder.AddAttribute(32, "style", "width: 100%; height: 100%; background-color: " + BackgroundColor + ";");
                builder.OpenElement(33, "div");
                builder.AddAttribute(34, "style", "padding: 4px 4px 4px 4px; " + ImageSize);
                builder.OpenElement(35, "button");
                builder.AddAttribute(36, "type", "button");
                builder.AddAttribute(37, "style", "width: 100%; height: 100%; border: none; background: none; background-image: url('" + ResolvedDisabledImageResource + "'); background-size: 100% 100%; ");
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(38, "div");
                // DisabledOffset is the negated Height. For example, Height 32 gives "top: -32px",
                // which lifts this div by the button's full height.
                builder.AddAttribute(39, "style", "width: 100%; height: 100%; background-color: transparent; position: relative; top: " + DisabledOffset + "; ");
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                AddImageButton(builder, 40, ResolvedImageResource, false);
            }

            // This presenter is added after every variant, so the reference capture always runs.
            builder.OpenComponent<ContextMenuPresenter>(41);
            builder.AddComponentReferenceCapture(42, value => MenuPresenter = (ContextMenuPresenter)value);
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// The input id is the prefix plus the element Id, e.g. prefix "custom-input-enabled" with
        /// Id 7 gives "custom-input-enabled-Id7". For "Text|*.txt|All|*.*", AcceptedFormats yields
        /// ".txt": "|*.*" at index 14 fails the index + 6 &lt;= 18 length test.
        /// </summary>
        private void AddInputFile(RenderTreeBuilder builder, int sequence, string inputPrefix)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<InputFile>(0);
            builder.AddAttribute(1, "id", ButtonUniqueId(inputPrefix));
            builder.AddAttribute(2, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnFileSelected));
            builder.AddAttribute(3, "accept", AcceptedFormats);
            builder.AddAttribute(4, "multiple", IsMultiple);
            builder.AddAttribute(5, "disabled", IsDisabled);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// ContentTemplateHostType throws when no template was resolved, so this is only called
        /// under HasTemplate. The host receives this button as Parent and later reports back
        /// through NotifyTemplateLoaded.
        /// </summary>
        private void AddTemplateHost(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<DynamicComponent>(0);
            builder.AddAttribute(1, "Type", ContentTemplateHostType);
            builder.AddAttribute(2, "Parameters", ContentParameterDictionary);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// The visible text is a label bound to the input by id. Clicking the text therefore opens
        /// the browser's file dialog directly, which meets the synchronous-click requirement
        /// without any forwarding.
        /// </summary>
        private void AddTextFileButton(RenderTreeBuilder builder, int sequence, string buttonId, string inputPrefix)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", buttonId);
            builder.AddAttribute(2, "style", "box-sizing: border-box; display: grid; justify-items: stretch; align-items: stretch; " + FontString);
            AddInputFile(builder, 3, inputPrefix);
            builder.OpenElement(4, "label");
            builder.AddAttribute(5, "for", ButtonUniqueId(inputPrefix));
            builder.AddContent(6, Content);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// BackgroundColor reads IsPressed and IsHover, which the mouse handlers attached here can
        /// affect. With isFading, ForegroundOpacity dims the image to 0.4 and the native button is
        /// disabled. Without it, neither is applied, because the separate disabled branch handles
        /// that state.
        /// </summary>
        private void AddImageButton(RenderTreeBuilder builder, int sequence, string imageUrl, bool isFading)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "onmousemove", EventCallback.Factory.Create<MouseEventArgs>(this, OnMouseMove));
            builder.AddAttribute(2, "onmouseout", EventCallback.Factory.Create<MouseEventArgs>(this, OnMouseOut));
            builder.AddAttribute(3, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, OnMouseDown));
            builder.AddAttribute(4, "onmouseup", EventCallback.Factory.Create<MouseEventArgs>(this, OnMouseUp));
            builder.AddAttribute(5, "style", "width: 100%; height: 100%; background-color: " + BackgroundColor + ";");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "style", "padding: 4px 4px 4px 4px; " + ImageSize);
            builder.OpenElement(8, "button");
            builder.AddAttribute(9, "type", "button");
            builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnButtonClick));
            builder.AddAttribute(11, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, OnGotFocus));
            string opacityStyle = isFading ? "opacity: " + ForegroundOpacity + "; " : string.Empty;
            builder.AddAttribute(12, "style", "width: 100%; height: 100%; pointer-events: visible; border: none; background: none; background-image: url('" + imageUrl + "'); background-size: 100% 100%; " + opacityStyle);
            if (isFading)
            {
                builder.AddAttribute(13, "disabled", IsDisabled);
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }
    }
}
