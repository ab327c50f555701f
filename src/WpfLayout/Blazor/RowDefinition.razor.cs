/*
 * Declares a row for the cascading Grid. It has no markup and registers itself with the Grid once
 * when initialized. Height defaults to "*", and MinHeight and MaxHeight default to NaN.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.RenderTree;
using System;
using System.Windows;
using System.Windows.Controls;

namespace WpfLayout.Blazor
{
    public class RowDefinition : ComponentBase
    {
        [CascadingParameter]
        public Grid Parent { get; set; }

        [Parameter]
        public string Height { get; set; } = "*";


        [Parameter]
        public double MinHeight { get; set; } = Double.NaN;


        [Parameter]
        public double MaxHeight { get; set; } = Double.NaN;

        protected override void OnInitialized()
        {
            // Without a cascading Grid the row is not registered, and no error is raised.
            Parent?.AddRow(this);
            base.OnInitialized();
            StateHasChanged();
        }
    }
}
