/*
 * Declares a converter resource that registers itself under Key with the enclosing Resources. On
 * first request it loads the named assembly, finds the type, creates an instance as an
 * IValueConverter and caches it for later calls. Also defines a singleton placeholder resource
 * whose key is empty.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebAssembly.Services;

namespace WpfLayout.Blazor;


/// <summary>
/// Value Converter. CodeGenerator element.
/// </summary>
public class Converter : ComponentBase, IResource
{
    [CascadingParameter]
    public Resources? Parent { get; set; }

    [Inject]
    private LazyAssemblyLoader AssemblyLoader { get; set; } = null!;

    [Parameter]
    public string Key { get; set; } = string.Empty;

    [Parameter]
    public string TypeName { get; set; } = string.Empty;

    [Parameter]
    public string Namespace { get; set; } = string.Empty;

    [Parameter]
    public string Assembly { get; set; } = string.Empty;

    protected override void OnInitialized()
    {
        ResourceTree.AddResource(Parent, Key, this);
        base.OnInitialized();
    }

    /// <summary>
    /// Holds the created converter and stays null until resolution succeeds, so a failed lookup is
    /// tried again on the next call.
    /// </summary>
    private IValueConverter? ResolvedTypeNameInternal;

    public async Task<IValueConverter?> ResolvedTypeName()
    {
        if (ResolvedTypeNameInternal is null)
        {
            AssemblyManager.Init(AssemblyLoader);
            var assembly = await AssemblyManager.LoadByName(Assembly, null);
            // Example: Namespace "A.B" and TypeName "C" give "A.B.C"; an empty Namespace uses
            // TypeName alone.
            string typeNameWithNamespace
                = Namespace.Length > 0
                    ? Namespace + "." + TypeName
                    : TypeName;
            var type = assembly.GetType(typeNameWithNamespace);
            if (type is null)
                BindingTree.ThrowBindingException($"Type {typeNameWithNamespace} not found in assembly {assembly.FullName}.");
            else
            {
                // Activator.CreateInstance needs a public parameterless constructor. A type that
                // does not implement IValueConverter becomes null through the as cast.
                ResolvedTypeNameInternal = Activator.CreateInstance(type) as IValueConverter;
                if (ResolvedTypeNameInternal is null)
                    BindingTree.ThrowBindingException($"Type {typeNameWithNamespace} in assembly {assembly.FullName} is not a valid converter.");
            }
        }
        return ResolvedTypeNameInternal;
    }
}


public class InvalidResource : IResource
{
    public static readonly InvalidResource Instance = new();

    private InvalidResource()
    {
    }

    public string Key { get; } = string.Empty;
}
