using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Media;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using WpfLayout;
using WpfLayout.Blazor;
using System.Windows.Input;
using System.IO;
using System.Windows;
using Microsoft.JSInterop;
using System.Windows.Media.Imaging;

namespace System.Windows.Controls
{
    public partial class Button : ControlElement, ICommandSource, IControlTemplateParent
    {
        [CascadingParameter]
        public override IFrameworkElementParent Parent { get; set; }

        [Parameter]
        public string CommandKey { get; set; } = string.Empty;
        [Parameter]
        public string CommandParameterBinding { get; set; } = string.Empty;
        [Parameter]
        public object? CommandParameterFallbackValue { set => InitCommandParameterField(value); }

        [Parameter]
        public string Content { get; set; } = string.Empty;

        [Parameter]
        public int FontSize { get; set; } = 0;
        [Parameter]
        public string FontFamily { get; set; } = string.Empty;
        [Parameter]
        public string FontStyle { get; set; } = string.Empty;
        [Parameter]
        public string FontWeight { get; set; } = string.Empty;

        [Parameter]
        public string ForegroundBinding { get; set; } = string.Empty;
        [Parameter]
        public string ForegroundColor { set => InitForegroundField(SolidColorBrush.FromString(value)); }
        [Parameter]
        public Brush? ForegroundFallbackValue { set => InitForegroundField(value); }

        [Parameter]
        public string ImageKey { get; set; } = string.Empty;
        [Parameter]
        public string ImageBinding { get; set; } = string.Empty;
        [Parameter]
        public string ImageFallbackValue { set => InitImageField(value); }

        [Parameter]
        public string DisabledImageKey { get; set; } = string.Empty;

        [Parameter]
        public FileDialogMode FileDialogMode { get; set; } = FileDialogMode.None;
        [Parameter]
        public string FileDialogFilter { get; set; } = string.Empty;

        [Parameter]
        public string TemplateKey { get; set; } = string.Empty;

        [Parameter]
        public string GotFocusEvent { get; set; } = string.Empty;

        [Inject]
        private IJSRuntime JSRuntime { get; set; } = default!;

        public Binding<object?> CommandParameterBindingResolved { get; set; } = Binding<object?>.None;
        public Binding<Brush> ForegroundBindingResolved { get; set; } = Binding<Brush>.None;
        public Binding<string> ImageBindingResolved { get; set; } = Binding<string>.None;

        private bool IsRendered;
        private bool IsLoaded;

        private object? CommandParameterField;
        private Brush ForegroundField = Brushes.Black;
        private string ImageField = string.Empty;

        /// <summary>
        /// Runs once per instance, before the first render. Resources and the template must be
        /// resolved before the bindings are parsed, and the focus handler is attached last.
        /// Completion is signalled explicitly at the end, because the override below suppresses the
        /// base signal.
        /// </summary>
        protected override async Task OnFirstInit()
        {
            await FirstInit(Parent);
            InitTemplateResources();

            // Bindings are resolved here rather than in parameter setters. The Write/Read
            // delegates let the binding tree push source values into the fields and read them
            // back.
            CommandParameterBindingResolved = await BindingTree.ParsedBinding<object?>(Parent, DataContext, CommandParameterBinding, WriteCommandParameter, ReadCommandParameter, Binding<object?>.OneWay, "Button.CommandParameter");
            ForegroundBindingResolved = await BindingTree.ParsedBinding<Brush>(Parent, DataContext, ForegroundBinding, WriteForeground, ReadForeground, Binding<Brush>.OneWay, "Button.Foreground");
            ImageBindingResolved = await BindingTree.ParsedBinding<string>(Parent, DataContext, ImageBinding, WriteImage, ReadImage, Binding<string>.OneWay, "Button.Image");

            // Each initial source-to-property transfer is marshalled onto the renderer's sync
            // context. The Write methods it calls request a re-render.
            await InvokeAsync(() => BindingTree.UpdatePropertyFromSource(CommandParameterBindingResolved));
            await InvokeAsync(() => BindingTree.UpdatePropertyFromSource(ForegroundBindingResolved));
            await InvokeAsync(() => BindingTree.UpdatePropertyFromSource(ImageBindingResolved));

            GotFocus += EventTools.ResolveHandler<RoutedEventHandler>(this, GotFocusEvent);

            base.SetIsFirstInitCompleted();
        }

        /// <summary>
        /// Left empty on purpose, so that the base class does not mark first-init complete on its
        /// own. Only the call at the end of OnFirstInit sets the flag, after all bindings have been
        /// pushed from their sources.
        /// </summary>
        protected override void SetIsFirstInitCompleted()
        {
        }

        // This method is called if and when this specific button has been rendered the first time.
        // We need to verify that it has been loaded
        // - If there is no template, we immediately notify it has been loaded.
        // - If there is a template, the load notification must come from the container.
        protected override void NotifyThisElementLoaded()
        {
            IsRendered = true;
            NotifyWhenLoaded();
        }

        /// <summary>
        /// Loaded is reported at most once, and only after both conditions hold: this button has
        /// rendered, and, when a template is used, its host has called NotifyTemplateLoaded. The
        /// two callbacks may arrive in either order, so each one calls this method.
        /// </summary>
        private void NotifyWhenLoaded()
        {
            if (!IsLoaded && IsRendered)
            {
                if (!HasTemplate || AttachedContentTemplateHost != null)
                {
                    IsLoaded = true;
                    base.NotifyThisElementLoaded();
                }
            }
        }

        /// <summary>
        /// Fallback parameters apply only while IsFirstInit is set. Later parameter pushes from the
        /// parent are ignored, so they cannot overwrite values written by a binding.
        /// </summary>
        private void InitCommandParameterField(object? value) { if (IsFirstInit) CommandParameterField = value; }
        public object? CommandParameter => CommandParameterField;
        public object? ReadCommandParameter() => CommandParameterField;
        /// <summary>
        /// The reference comparison skips redundant re-renders. A new but equal object still
        /// triggers one.
        /// </summary>
        public void WriteCommandParameter(object? value)
        {
            if (CommandParameterField != value)
            {
                CommandParameterField = value;
                TaskDispatcher.StateHasChangedAsync(this);
            }
        }

        private void InitForegroundField(Brush? value) { if (IsFirstInit) ForegroundField = value; }
        public Brush Foreground => ForegroundField;
        public Brush ReadForeground() => ForegroundField;
        /// <summary>
        /// Same write rule as for CommandParameter: a re-render is requested only when the
        /// reference changes.
        /// </summary>
        public void WriteForeground(Brush value)
        {
            if (ForegroundField != value)
            {
                ForegroundField = value;
                TaskDispatcher.StateHasChangedAsync(this);
            }
        }

        private void InitImageField(string? value) { if (IsFirstInit) ImageField = value; }
        public string Image => ImageField;
        public string ReadImage() => ImageField;
        /// <summary>
        /// Uses string value equality, so writing an identical URL does not re-render.
        /// </summary>
        public void WriteImage(string value)
        {
            if (ImageField != value)
            {
                ImageField = value;
                TaskDispatcher.StateHasChangedAsync(this);
            }
        }

        protected override string DisplayType => string.Empty;

        public bool IsTextContent => Content.Length > 0;
        public bool IsImageBinding => ImageBinding.Length > 0;
        /// <summary>
        /// An image button with a DisabledImageKey is not treated as simple. When it is enabled, it
        /// still renders ResolvedImageResource without fading.
        /// </summary>
        public bool IsSimpleImage => ImageKey.Length > 0 && DisabledImageKey.Length == 0;

        /// <summary>
        /// Throws when the key is missing or does not resolve to a BitmapImage. An empty ImageKey
        /// reaching this point therefore throws as well.
        /// </summary>
        public string ResolvedImageResource => 
            (ResourceTree.FindResource(Parent, ImageKey) as BitmapImage ?? throw new NullReferenceException($"Invalid button image resource key '{ImageKey}'.")).UriSource;

        public string ResolvedDisabledImageResource => 
            (ResourceTree.FindResource(Parent, DisabledImageKey) as BitmapImage ?? throw new NullReferenceException($"Invalid button disabled image resource key '{DisabledImageKey}'.")).UriSource;

        public string BackgroundColor
        {
            get
            {
                // The disabled state takes priority over pressed, and pressed over hover. Only a
                // pressed or hovered enabled button gets a visible background.
                Brush backgroundBrush = IsDisabled ? Brushes.Transparent :
                                        IsPressed ? ControlTools.DefaultPressed :
                                        IsHover ? ControlTools.DefaultHover :
                                        Brushes.Transparent;
                return backgroundBrush.ToString();
            }
        }
        public string ForegroundOpacity => IsDisabled ? "0.4" : "1.0";

        /// <summary>
        /// A negative offset equal to the full height. It shifts the overlay div up by one button
        /// height so that it covers the image above it, e.g. Height 32 gives "-32px ".
        /// </summary>
        public string DisabledOffset => $"-{ControlTools.DoubleString(Height)}px ";

        /// <summary>
        /// Leaves room for the 4px padding on each side, e.g. a 40x32 button gives a 32x24 image
        /// area.
        /// </summary>
        public string ImageSize => $"width: {ControlTools.DoubleString(Width - 8)}px; height: {ControlTools.DoubleString(Height - 8)}px; ";

        public string FontString => ControlTools.FontSizeString(FontSize);

        /// <summary>
        /// Combines the prefix with the element Id so that a label's "for" targets only this
        /// button's input, even with several file buttons on the page.
        /// </summary>
        public string ButtonUniqueId(string prefix) => $"{prefix}-Id{Id}";

        public bool IsFileButton => FileDialogMode == FileDialogMode.Open || FileDialogMode == FileDialogMode.OpenMultiple;
        public bool IsMultiple => FileDialogMode == FileDialogMode.OpenMultiple;
        /// <summary>
        /// Turns a dialog filter into an HTML accept list. For each "|*." match, the two chars "|*"
        /// are skipped and up to 5 chars are copied until a '|' or a non-ASCII char. For example,
        /// "Text|*.txt|Images|*.png" gives ".txt,.png". A match must have at least 6 chars
        /// remaining, so a short extension at the very end of the filter is not included.
        /// </summary>
        public string AcceptedFormats
        {
            get
            {
                string retVal = string.Empty;
                int index = 0;
                while ((index = FileDialogFilter.IndexOf("|*.", index)) >= 0 && index + 6 <= FileDialogFilter.Length)
                {
                    index += 2;
                    if (retVal.Length > 0) retVal += ",";
                    string extension = string.Empty;
                    for (int i = index; i < index + 5 && i < FileDialogFilter.Length; i++)
                    {
                        char c = FileDialogFilter[i];
                        if (c == '|' || !char.IsAscii(c)) break;
                        extension += c;
                    }
                    retVal += extension;
                }
                return retVal;
            }
        }

        private async Task OnFileSelected(InputFileChangeEventArgs? args)
        {
            if (args != null)
            {
                if (IsMultiple)
                {
                    try
                    {
                        // Allows up to 10000 files. A selection above that makes GetMultipleFiles
                        // throw, which is caught below and only logged, and no command runs.
                        var browserFileList = args.GetMultipleFiles(10000);
                        await TriggerFileOpenMultiple(browserFileList);
                    }
                    catch (Exception exception)
                    {
                        Console.WriteLine(exception.Message);
                    }
                }
                else
                {
                    var browserFile = args.File;
                    if (browserFile != null)
                    {
                        string? name = browserFile.Name;
                        if (name != null)
                        {
                            await TriggerFileOpen(browserFile, name);
                        }
                    }
                }
            }
        }

        // In the files input button, a hidden native HTML input button is located on top of the
        // WPF visual button. This causes the WPF visual button not to be clickable.
        // This task executes on a WPF click on the native WPF element.
        // If the native HTML browser input button is enabled, it forwards the click event to the
        // native button.
        public async Task ForwardClick(MouseEventArgs args)
        {
            // The input's id is the prefix AddInputFile uses, made unique by ButtonUniqueId.
            await ForwardClickEvent(ButtonUniqueId("custom-input-enabled"));
        }

        // The WPF visual button triggers a command when clicked.
        // This task is executed from the button click Blazor event.
        // Opening a file cannot be triggered programmatically, this is only possible via an
        // HTML input element, which is present in the button content, via a Blazor InputFile.
        // The input element must be clicked (opening closing the file select dialog) in an synchronous manner,
        // (i.e. in a non-async method, using no 'awaits')
        // otherwise the file select dialog would not open.
        // To overcome this restriction, the HTML input component is put behind the WPF visual button,
        // instead of being a sub-element of the WPF visual button.
        // It has therefore no click eventhandler.
        // The WPF visual button is clicked via a task 'TriggerCommand' which is presented by 'onclick' event.
        // Opening the completed HTML file select dialog is an asynchronous event, triggering the task 'OnFileSelected' via
        // the HTML-input 'OnChange' event.
        // The awaited completion of this task indicates if the dialog was canceled, or completed with a single or 
        // multiple file select.
        public async Task TriggerCommand()
        {
            // Only None/default and Save run the command from the click. Open modes run it later
            // from OnFileSelected, after the browser dialog has closed.
            switch (FileDialogMode)
            {
                case FileDialogMode.None:
                default:
                    {
                        ExecutedRoutedEventArgs Args = new(this, CommandParameter);
                        // The command runs on Task.Run. Handlers should not assume they are on the
                        // renderer's context.
                        await Task.Run(() => CommandBindingTree.Trigger(Parent, CommandKey, Args));
                        break;
                    }
                case FileDialogMode.Open:
                case FileDialogMode.OpenMultiple:
                    // Do nothing, handled somewhere else via file selected task
                    break;
                case FileDialogMode.Save:
                    {
                        // The command handler fills FilePath and ContentBytes on this result
                        // object. An empty FilePath after the handler returns means nothing is
                        // downloaded.
                        FileDialogResult Result = new(FileDialogMode, string.Empty, Array.Empty<byte>());
                        ExecutedRoutedEventArgs Args = new(this, Result);
                        await Task.Run(() => CommandBindingTree.Trigger(Parent, CommandKey, Args));
                        if (Result.FilePath.Length > 0)
                        {
                            await TriggerFileSave(Result.FilePath, Result.ContentBytes);
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Each file is read fully into memory with a 512000-byte limit. A larger file, or any read
        /// failure, is swallowed, and the command is then not triggered at all.
        /// </summary>
        private async Task TriggerFileOpen(IBrowserFile browserFile, string name)
        {
            byte[]? FileContentBytes = null;
            try
            {
                using Stream stream = browserFile.OpenReadStream(512000);
                using var memStream = new MemoryStream();
                await stream.CopyToAsync(memStream);
                _ = memStream.Seek(0, SeekOrigin.Begin);
                using var binaryReader = new BinaryReader(memStream);
                // The cast to int is safe here because the stream limit keeps the length well
                // under int.MaxValue.
                FileContentBytes = binaryReader.ReadBytes((int)memStream.Length);
            }
            catch { }
            if (FileContentBytes != null)
            {
                FileDialogResult Result = new(FileDialogMode, name, FileContentBytes);
                ExecutedRoutedEventArgs Args = new(this, Result);
                await Task.Run(() => CommandBindingTree.Trigger(Parent, CommandKey, Args));
            }
        }

        /// <summary>
        /// Builds a name-to-bytes table. A file that fails to read is still added, with null bytes.
        /// For duplicate names, only the first file is kept. If no file has a name, no command is
        /// raised.
        /// </summary>
        private async Task TriggerFileOpenMultiple(IReadOnlyList<IBrowserFile> browserFiles)
        {
            Dictionary<string, byte[]?> FileContentBytesTable = new();
            foreach(IBrowserFile browserFile in browserFiles)
            {
                string? name = browserFile.Name;
                if (name != null)
                {
                    byte[]? FileContentBytes = null;
                    try
                    {
                        using Stream stream = browserFile.OpenReadStream(512000);
                        using var memStream = new MemoryStream();
                        await stream.CopyToAsync(memStream);
                        _ = memStream.Seek(0, SeekOrigin.Begin);
                        using var binaryReader = new BinaryReader(memStream);
                        FileContentBytes = binaryReader.ReadBytes((int)memStream.Length);
                    }
                    catch { }
                    if (!FileContentBytesTable.ContainsKey(name))
                    {
                        FileContentBytesTable.Add(name, FileContentBytes);
                    }
                    FileContentBytes = null;
                }
            }
            if (FileContentBytesTable.Count > 0)
            {
                FileDialogResult Result = new(FileDialogMode, FileContentBytesTable);
                ExecutedRoutedEventArgs Args = new(this, Result);
                await Task.Run(() => CommandBindingTree.Trigger(Parent, CommandKey, Args));
            }
        }

        /// <summary>
        /// Streams the bytes to a JS function named downloadFileFromStream, which must be defined
        /// on the page. Errors, including a missing function, are swallowed silently.
        /// </summary>
        private async Task TriggerFileSave(string fileName, byte[] contentBytes) {
            try 
            { 
                using Stream stream = new MemoryStream(contentBytes);
                using var streamRef = new DotNetStreamReference(stream: stream, leaveOpen: false);
                await JSRuntime.InvokeVoidAsync("downloadFileFromStream", fileName, streamRef);
            }
            catch { }
        }

        // Used by button template
        public bool HasTemplate => ResolvedContentTemplate != null;
        private ControlTemplate? ResolvedContentTemplate = null;        // Populated in OnFirstInit before Razor is rendered.

        public void InitTemplateResources()
        {
            if (TemplateKey.Length > 0)
            {
                // A TemplateKey that does not resolve to a ControlTemplate throws during first
                // init. An empty key means the button has no template.
                ResolvedContentTemplate = ResourceTree.FindResource(Parent, TemplateKey) as ControlTemplate ?? throw new NullReferenceException($"Invalid control template resource key {TemplateKey}");
            }
        }

        /// <summary>
        /// Only valid when HasTemplate is true, which the render path ensures before calling it.
        /// </summary>
        public Type ContentTemplateHostType =>
            ResolvedContentTemplate?.Layout ?? throw new NullReferenceException($"Invalid control template host type (Id={Id}).");

        public Dictionary<string, object?> ContentParameterDictionary =>
            new()
            {
                {"Parent", this},
                {"DataContext", DataContext},
                {"Content", Content},           // Optional, used by button template
            };

        private IControlTemplateHost? AttachedContentTemplateHost = null; // Populated in NotifyTemplateLoaded

        /// <summary>
        /// Keeps the template host's enabled state in sync after it attaches. Before it attaches,
        /// NotifyTemplateLoaded copies the current state instead.
        /// </summary>
        public override void WriteIsEnabled(bool value)             // Overrides control element method
        {
            base.WriteIsEnabled(value);
            AttachedContentTemplateHost?.SetIsEnabled(value);
        }
        public void NotifyTemplateLoaded(IControlTemplateHost controlTemplateHost)
        {
            // Callback from the content template host to report it is now also properly loaded.
            // Note that this element (the button) received an onafterrendered call before.
            AttachedContentTemplateHost = controlTemplateHost;
            // Pass on enabled state
            AttachedContentTemplateHost.SetIsEnabled(IsEnabled);
            NotifyWhenLoaded();
        }
    }
}
