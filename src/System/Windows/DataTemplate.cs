/*
 * Registers a data template as a resource when it initializes and renders nothing. With a
 * non-empty Key it is stored under that string. With an empty Key it is stored under a Type, which
 * is looked up by DataType in an assembly that is lazily loaded by AssemblyName.
 */
using System.Reflection;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.WebAssembly.Services;

namespace System.Windows
{
    public class DataTemplate :
        ComponentBase, WpfLayout.Blazor.IResource
    {
        [CascadingParameter] public WpfLayout.Blazor.Resources? Parent { get; set; }
        [Parameter] public Type? Layout { get; set; }
        /// <summary>
        /// Set only on the keyless path, and stays null when a Key is given.
        /// </summary>
        public Type DataTemplateType { get; private set; } = null!;
        [Inject] private LazyAssemblyLoader AssemblyLoader { get; set; } = null!;
        [Parameter] public string Key { get; set; } = string.Empty;
        [Parameter] public string DataType { get; set; } = string.Empty;
        [Parameter] public string AssemblyName { get; set; } = string.Empty;

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
        }

        /// <summary>
        /// Because this override is async void, the framework does not wait for the assembly load.
        /// Registration by type happens only after LoadByName completes.
        /// </summary>
        protected override async void OnInitialized()
        {
            if (Key.Length == 0)
            {
                // The loader must be given to the assembly manager before LoadByName is called.
                WpfLayout.Blazor.AssemblyManager.Init(AssemblyLoader);
                Assembly assembly = await WpfLayout.Blazor.AssemblyManager.LoadByName(AssemblyName);
                // DataType must be a full type name inside the loaded assembly. If it is missing,
                // a TypeLoadException is thrown that names both the type and the assembly.
                DataTemplateType = (assembly.GetType(DataType) ?? throw new TypeLoadException("Type " + DataType +
                    " not found in " + assembly.FullName));
                WpfLayout.Blazor.ResourceTree.AddResource(Parent, DataTemplateType, this);
            }
            else
            {
                WpfLayout.Blazor.ResourceTree.AddResource(Parent, Key, this);
            }

            base.OnInitialized();
        }
    }
}
