using Microsoft.AspNetCore.Components;
using System.Windows.Input;

namespace WpfLayout.Blazor
{
    /// <summary>
    /// Declared inside CommandBindings: ties CommandKey to the container's public method named by
    /// Executed. Renders nothing.
    /// </summary>
    public class CommandBinding : ComponentBase
    {
        [CascadingParameter]
        public CommandBindings? Parent { get; set; }

        [Parameter]
        public string CommandKey { get; set; } = string.Empty;

        [Parameter]
        public string Executed { get; set; } = string.Empty;

        public ExecutedRoutedEventHandler Handler { get; set; } = (sender, args) => { };

        public static readonly CommandBinding Invalid = new();

        protected override void OnInitialized()
        {
            CommandBindingTree.InitAndAddHandler(this, Parent!.Parent);

            base.OnInitialized();
        }
    }
}
