/*
 * Declares a data template selector in markup. The component registers itself as a resource under
 * Key, and Init later loads the named assembly lazily and creates the selector type, to which
 * GetSelectedTemplate hands each request.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebAssembly.Services;
using WpfLayout.Blazor;

namespace WpfLayout.Blazor
{
    public partial class TemplateSelector : ComponentBase, IResource
    {
        protected override void OnInitialized()
        {
            // Parent is the cascading Resources, so the entry lands in that container's own
            // parent.
            ResourceTree.AddResource(Parent, Key, this);

            base.OnInitialized();
        }

        /// <summary>
        /// Must complete before GetSelectedTemplate is called. The type is created through its
        /// parameterless constructor, and a type that can't be found or doesn't derive from
        /// DataTemplateSelector throws TypeLoadException.
        /// </summary>
        public async Task Init(object? dataContext)
        {
            AssemblyManager.Init(AssemblyLoader);

            var assembly = await AssemblyManager.LoadByName(Assembly);

            var type = assembly.GetType(FullTypeName) ?? throw new System.TypeLoadException($"Type {FullTypeName} not found in assembly {assembly}.");

            ResolvedSelector = System.Activator.CreateInstance(type) as DataTemplateSelector ?? throw new System.TypeLoadException($"Type {FullTypeName} in assembly {assembly} is not a valid template selector.");
        }


        /// <summary>
        /// With Namespace "My.Views" and TypeName "RowSelector" this gives "My.Views.RowSelector";
        /// an empty Namespace leaves just TypeName.
        /// </summary>
        public string FullTypeName => Namespace.Length > 0 ? Namespace + "." + TypeName : TypeName;

        public DataTemplate? GetSelectedTemplate(object item, DependencyObject container)
        {
            if (ResolvedSelector is null)
                throw new System.InvalidOperationException($"TemplateSelector not initialized for type '{FullTypeName}'.");

            return ResolvedSelector.SelectTemplate(item, container);
        }

        public DataTemplateSelector? ResolvedSelector { get; private set; }

        [CascadingParameter]
        public Resources? Parent { get; set; }
        [Inject]
        private LazyAssemblyLoader? AssemblyLoader { get; set; }

        [Parameter]
        public string Key { get; set; } = string.Empty;
        [Parameter]
        public string TypeName { get; set; } = string.Empty;
        [Parameter]
        public string Namespace { get; set; } = string.Empty;
        [Parameter]
        public string Assembly { get; set; } = string.Empty;
    }
}
