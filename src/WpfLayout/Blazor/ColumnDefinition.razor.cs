using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.RenderTree;
using System;
using System.Windows;
using System.Windows.Controls;

namespace WpfLayout.Blazor
{
    public class ColumnDefinition : ComponentBase
    {
        [CascadingParameter]
        public Grid Parent { get; set; }

        [Parameter]
        public string Width { get; set; } = "*";


        [Parameter]
        public double MinWidth { get; set; } = Double.NaN;


        [Parameter]
        public double MaxWidth { get; set; } = Double.NaN;

        protected override void OnInitialized()
        {
            // Registers this column with the cascading Grid. Outside a Grid, Parent is null and no
            // column is registered.
            Parent?.AddColumn(this);
            base.OnInitialized();
            StateHasChanged();
        }
    }
}
