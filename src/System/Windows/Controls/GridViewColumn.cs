/*
 * Declares a list view column that renders nothing and only carries header, width, template and
 * command settings. On initialization it registers itself with the ListView cascaded as
 * ParentControl; ListViewElement appends it to ColumnList.
 */
using Microsoft.AspNetCore.Components;
using System.Windows.Input;

namespace System.Windows.Controls
{
    public class GridViewColumn : ComponentBase, ICommandSource
    {
        [CascadingParameter(Name = "ParentControl")]
        public ListView? ParentControl { get; set; }

        [Parameter]
        public string Header { get; set; } = string.Empty;

        [Parameter]
        public double Width { get; set; } = double.NaN;

        [Parameter]
        public string CellTemplateKey { get; set; } = string.Empty;

        [Parameter]
        public string CellTemplateSelectorKey { get; set; } = string.Empty;

        [Parameter]
        public string CommandKey { get; set; } = string.Empty;

        [Parameter]
        public object CommandParameter { get; set; } = string.Empty;
        protected override void OnInitialized()
        {
            // Without a cascaded list view the column is not registered.
            ParentControl?.AddGridColumn(this);
            base.OnInitialized();
            StateHasChanged();
        }

        /// <summary>
        /// Empty output: the column contributes only its settings.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            {
                // Empty
            }
        }
    }
}
