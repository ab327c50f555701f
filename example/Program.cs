using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.AspNetCore.Components.WebAssembly.Services;
using Microsoft.JSInterop;
using System.Windows;
using WpfLayout.Blazor;
using Example;

var builder = WebAssemblyHostBuilder.CreateDefault(args);
builder.RootComponents.Add<App>("#app");
var host = builder.Build();

// The library's start-up calls: message boxes through the browser, and the assemblies that
// templates, converters and selectors name.
DialogBox.Init(host.Services.GetRequiredService<IJSRuntime>());
AssemblyManager.Init(host.Services.GetRequiredService<LazyAssemblyLoader>());
AssemblyManager.InitAssemblyTable(new() { typeof(App).Assembly });

await host.RunAsync();
