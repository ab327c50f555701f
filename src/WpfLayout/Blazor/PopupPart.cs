using System;
using System.Collections.Generic;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using CustomControls;
using System.Windows.Controls;

namespace WpfLayout.Blazor
{
    /// <summary>
    /// A generic component representing a popup part to be included in ControlTemplate or DataTemplate.
    /// Its dedicated purpose is to bring all standard popup part declarations available for PopupButton, i.e.:
    /// 
    ///  - The size (width and height) and offset (left and top padding) of popup where the Content template is attached.
    ///  
    /// </summary>
    public class PopupPart : ComponentBase, IDataTemplateParent
    {
        [CascadingParameter]
        public PopupButton? Parent { get; set; }

        /// <summary>
        /// Accessing this without a cascaded PopupButton throws.
        /// </summary>
        public PopupButton ParentPopupButton => Parent ?? throw new InvalidOperationException("Unexpected missing popup button parent.");
        
        /// <summary>
        /// A new dictionary is built on every read, which passes the popup itself as the template
        /// parent and the button Content as the data context.
        /// </summary>
        public Dictionary<string, object?>? ParameterDictionary => new()
        {
            { "Parent", this },
            { "DataContext", ParentPopupButton.Content }
        };
        
        public Type? ContentTemplateHostType => ParentPopupButton.ContentTemplateHostType;

        #region CSS and other Properties

        public bool IsExpanded => ParentPopupButton.IsExpanded;
        
        public string PopupPaddingLeft => ParentPopupButton.PopupPaddingLeft;
        
        public string PopupPaddingTop => ParentPopupButton.PopupPaddingTop;

        public string PopupWidthString => ParentPopupButton.PopupWidthString;
 
        public string PopupHeight => ParentPopupButton.PopupHeight;
 
        #endregion CSS and other Properties

        #region Template
        public void NotifyTemplateLoaded(IDataTemplateHost dataTemplateHost)
        {
            // The re-render is queued through InvokeAsync and is not awaited, so the host can
            // report from any context.
            _ = InvokeAsync(StateHasChanged);
        }
        #endregion Template

        public string GlobalZIndex => Grid.GlobalZIndex.ToString();

        #region Rendering

        /// <summary>
        /// Renders the content template of the popup button only while it is expanded.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // A collapsed popup renders nothing, so the content template is removed from the tree
            // and is built again the next time it expands.
            if (IsExpanded)
            {
                builder.OpenElement(0, "div");
                // pointer-events: none stops the overlay box from taking clicks; the z-index value
                // comes from Grid.GlobalZIndex.
                builder.AddAttribute(1, "style", "position: absolute; z-index: " + GlobalZIndex + "; pointer-events: none; padding-left: " + PopupPaddingLeft + "; padding-top: " + PopupPaddingTop + "; " + PopupWidthString + "; " + PopupHeight + "; ");
                builder.OpenComponent<DynamicComponent>(2);
                builder.AddAttribute(3, "Type", ContentTemplateHostType);
                builder.AddAttribute(4, "Parameters", ParameterDictionary);
                builder.CloseComponent();
                builder.CloseElement();
            }
        }

        #endregion Rendering
    }
}
