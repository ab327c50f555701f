/*
 * Renders a 24-pixel image button, a 5-pixel spacer and a header span, taking the image URL,
 * header text and header style from the PopupButton that cascades down as Parent. Every mouse and
 * focus event on the button element is forwarded to that parent, so this component keeps no state
 * of its own. Each property and handler goes through ParentPopupButton, so Parent must be supplied
 * before rendering.
 */
using System;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using CustomControls;

namespace WpfLayout.Blazor
{
    /// <summary>
    /// A generic component representing a button part to be included in ControlTemplate or DataTemplate.
    /// Its dedicated purpose is to bring all standard button part declarations available for PopupButton, i.e.:
    /// 
    ///  - The relevant events,
    ///  - the ImageNormalIdle image of the button and its header with its style.
    ///  
    /// </summary>
    public class ButtonPart : ComponentBase
    {
        [CascadingParameter]
        public PopupButton? Parent { get; set; }

        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();
        }

        /// <summary>
        /// Throws instead of returning null, so rendering or any forwarded event fails at once when
        /// the component sits outside a PopupButton cascade.
        /// </summary>
        public PopupButton ParentPopupButton => Parent ?? throw new InvalidOperationException("Unexpected missing popup button parent.");

        #region CSS and other Properties

        public string ImageNormalIdle => ParentPopupButton.ImageNormalIdle;

        public string HeaderStyle => ParentPopupButton.HeaderStyle;

        public string Header => ParentPopupButton.Header;

        #endregion CSS and other Properties

        #region Compound Events Support

        /// <summary>
        /// Virtual so a derived part can change the forwarding; the MouseEventArgs the render-tree
        /// callbacks receive is dropped here.
        /// </summary>
        public virtual void OnMouseMove()
        {
            ParentPopupButton.OnMouseMove();
        }

        public virtual void OnMouseOut()
        {
            ParentPopupButton.OnMouseOut();
        }

        public virtual void OnMouseDown()
        {
            ParentPopupButton.OnMouseDown();
        }

        public virtual void OnMouseUp()
        {
            ParentPopupButton.OnMouseUp();
        }

        /// <summary>
        /// Unlike the mouse handlers this one is not virtual and passes its FocusEventArgs on to
        /// the parent.
        /// </summary>
        public void OnGotFocus(FocusEventArgs args)
        {
            ParentPopupButton.OnGotFocus(args);
        }

        #endregion

        #region Rendering

        /// <summary>
        /// Renders the image button, a small spacer and the header text.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // type "button" keeps the element from submitting an enclosing form.
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            builder.AddAttribute(2, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, OnGotFocus));
            builder.AddAttribute(3, "onmousemove", EventCallback.Factory.Create<MouseEventArgs>(this, OnMouseMove));
            builder.AddAttribute(4, "onmouseout", EventCallback.Factory.Create<MouseEventArgs>(this, OnMouseOut));
            builder.AddAttribute(5, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, OnMouseDown));
            builder.AddAttribute(6, "onmouseup", EventCallback.Factory.Create<MouseEventArgs>(this, OnMouseUp));
            // The image is stretched to the fixed 24x24 box by background-size 100% 100%, so its
            // own proportions are not kept.
            builder.AddAttribute(7, "style", "width: 24px; height: 24px; border: none; background: none; background-image: url('" + ImageNormalIdle + "'); background-size: 100% 100%;");
            builder.CloseElement();

            builder.AddMarkupContent(8, "<div style=\"width: 5px;\"></div>");

            builder.OpenElement(9, "span");
            // align-self comes first so a HeaderStyle that also sets it overrides it, since the
            // later declaration wins.
            builder.AddAttribute(10, "style", "align-self: center; " + HeaderStyle);
            builder.AddContent(11, Header);
            builder.CloseElement();
        }

        #endregion Rendering
    }
}
