/*
 * Turns binding strings such as {Binding Path=..., Converter=..., ConverterParameter=...,
 * Mode=...} into Binding<T> objects and keeps them in step with their source. ParsedBinding strips
 * the braces. ParsedBindingDetails reads the keys, resolves the converter and parameter through
 * the resource tree or reflection, walks the dotted path into a list of PropertyInfo, and builds
 * reader and writer actions over that list. Each INotifyPropertyChanged object along the path is
 * entered in the static BindingTable and subscribed to OnPropertyChanged, which reruns the readers
 * of matching bindings. While a binding is being built, a static context string is set so
 * ThrowBindingException can print it.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace WpfLayout.Blazor
{
    public static class BindingTree
    {
        /// <summary>
        /// Compiled in only in DEBUG builds, and even then it writes only while EnableLog is true.
        /// </summary>
        [Conditional("DEBUG")]
        private static void Log(string message)
        {
            if (EnableLog)
            {
                Console.WriteLine($"Binding Tree - {message}");
            }
        }

        /// <summary>
        /// Returns Binding&lt;T&gt;.None for any text that is not a binding, so callers can pass
        /// literal attribute values through here. Example: "{Binding Path=Name, Mode=TwoWay}"
        /// yields the detail text "Path=Name, Mode=TwoWay".
        /// </summary>
        public static async Task<Binding<T>> ParsedBinding<T>(object parent, object dataContext, string bindingString, Action<T> writeProperty, Func<T> readProperty, int defaultMode, string targetName)
        {
            string bindingStringStart = "{Binding ";
            string bindingStringEnd = "}";

            string bindingDetailString;
            // The first test needs a space after "Binding", so the bare "{Binding}" fails it. That
            // form is handled next with an empty detail string, which binds to the data context
            // itself.
            if (bindingString.StartsWith(bindingStringStart) && bindingString.EndsWith(bindingStringEnd))
            {
                bindingDetailString = bindingString.Substring(bindingStringStart.Length, bindingString.Length - bindingStringStart.Length - bindingStringEnd.Length);
            }
            else if (bindingString == "{Binding}")
            {
                bindingDetailString = string.Empty;
            }
            else
            {
                return Binding<T>.None;
            }

            return await ParsedBindingDetails(parent, dataContext, bindingDetailString, writeProperty, readProperty, defaultMode, targetName);
        }

        /// <summary>
        /// Each detail is one comma-separated Key=Value pair. Unknown or bare entries, such as a
        /// path written without "Path=", are ignored and leave that setting empty, and a repeated
        /// key keeps its last value. Because the text is split on commas, no value can itself
        /// contain a comma.
        /// </summary>
        private static async Task<Binding<T>> ParsedBindingDetails<T>(object parent, object dataContext, string bindingDetailString, Action<T> writeProperty, Func<T> readProperty, int defaultMode, string targetName)
        {
            var bindingDetails = bindingDetailString.Split(",");
            string PathString = string.Empty;
            string Converter = string.Empty;
            string ConverterParameter = string.Empty;
            string Mode = string.Empty;
            foreach (var bindingDetail in bindingDetails)
            {
                ParsedDetail(bindingDetail, "Path", ref PathString);
                ParsedDetail(bindingDetail, "Converter", ref Converter);
                ParsedDetail(bindingDetail, "ConverterParameter", ref ConverterParameter);
                ParsedDetail(bindingDetail, "Mode", ref Mode);
            }

            string contextDetailString = $"Path={PathString}, Converter={Converter}, ConverterParameter={ConverterParameter}, Mode={Mode}";
            string parentDetailString = (parent is FrameworkElement frameworkElement) ? $", Parent Id={frameworkElement.Id}" : string.Empty;
            // The context is set before any lookup that may throw, so ThrowBindingException can
            // print which binding failed; it is cleared only after the binding is fully built.
            SetBindingExceptionContext($"{contextDetailString}, DataContext={dataContext}{parentDetailString}");

            // An empty Converter key gives PassthroughConverter, and an unknown key throws, so
            // dataConverter is non-null in the actions below.
            IValueConverter? dataConverter = await TryFindConverter(parent, Converter);

            object? dataConverterParameter = await TryFindConverterParameter(parent, dataContext, ConverterParameter);

            int mode = ParseMode<T>(Mode, defaultMode);
            // An empty path uses the shared PropertyPath.Empty instance, which
            // GetPropertyPathFromStringPath detects by reference and turns into an empty list.
            PropertyPath propertyPath = (PathString.Length > 0) ? new PropertyPath(PathString) : PropertyPath.Empty;
            var Source = GetPropertyPathFromStringPath(dataContext, propertyPath);
            // The writer pushes the target value back to the source. It reads the value through
            // readProperty, converts it back to the type of the last property on the path and
            // stores it there. With an empty path there is no property to write, so it does
            // nothing.
            Action writer = () =>
            {
                if (Source.Count > 0)
                {
                    T newValue = readProperty();
                    Type type = Source[Source.Count - 1].PropertyType;
                    var valueObj = dataConverter!.ConvertBack(newValue, type!, dataConverterParameter, System.Globalization.CultureInfo.CurrentCulture);
                    SetValueFromPropertyPath(Source, dataContext, valueObj);
                }
            };

            // The reader reads the source value along the path (the data context itself for an
            // empty path), passes it through the converter and pushes it to the target, changing
            // a value of another type, such as a number shown as text, to the target's type.
            Action reader = () =>
            {
                object? value = Source.Count > 0 ? GetValueFromPropertyPath(Source, dataContext) : dataContext;
                object? converted = dataConverter!.Convert(value, typeof(T), dataConverterParameter, System.Globalization.CultureInfo.CurrentCulture);
                writeProperty(converted is T typed ? typed : converted is null ? default! : (T)System.Convert.ChangeType(converted, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T), System.Globalization.CultureInfo.InvariantCulture));
            };
            Binding<T> binding = new Binding<T>(
                                        propertyPath,
                                        Converter,
                                        ConverterParameter,
                                        dataContext,
                                        mode,
                                        targetName,
                                        reader,
                                        writer);
            // Registration starts at the data context and follows the path, so a change at any
            // notifying level reruns the reader.
            InstallPropertyChangedHandler(binding, dataContext);
            ClearBindingExceptionContext();

            return binding;
        }

        /// <summary>
        /// Matches only when the trimmed entry begins with the key followed directly by "=", so
        /// "Mode = TwoWay" with spaces is not recognised. "ConverterParameter=x" does not match the
        /// key "Converter", because its tenth character is "P", not "=". On no match, detail keeps
        /// its previous value.
        /// </summary>
        private static void ParsedDetail(string detailString, string detailPattern, ref string detail)
        {
            detailString = detailString.Trim();
            if (detailString.StartsWith(detailPattern + "="))
            {
                detail = detailString.Substring(detailPattern.Length + 1, detailString.Length - detailPattern.Length - 1);
            }
        }

        /// <summary>
        /// Enters the source in BindingTable when it raises PropertyChanged, then asks the binding
        /// for the next binding and source along its path and recurses on them. A source that does
        /// not notify is skipped, but the walk still goes on.
        /// </summary>
        private static void InstallPropertyChangedHandler(IBinding binding, object source)
        {
            if (source is INotifyPropertyChanged notifySource)
            {
                // The event is subscribed once per source: OnPropertyChanged serves every binding
                // of the source.
                if (!BindingTable.ContainsKey(notifySource))
                {
                    BindingTable.Add(notifySource, new List<IBinding>());
                    notifySource.PropertyChanged += OnPropertyChanged;
                }

                // A binding is listed once per source, however often its path is walked again.
                if (!BindingTable[source].Exists(known => known.Reader == binding.Reader && known.PropertyPath.Equals(binding.PropertyPath)))
                    BindingTable[source].Add(binding);
            }

            if (binding.GetNext(source, out var nextBinding, out var nextSource))
            {
                InstallPropertyChangedHandler(nextBinding, nextSource);
            }
        }

        /// <summary>
        /// Prints the current binding context to the console, if one is set, before throwing, since
        /// the exception message carries only the reason.
        /// </summary>
        [DoesNotReturn]
        public static void ThrowBindingException(string message)
        {
            if (ExceptionContext.Length > 0)
            {
                Console.WriteLine("Binding Context:");
                Console.WriteLine(ExceptionContext);
            }

            throw new BindingException(message);
        }

        public static void SetBindingExceptionContext(string exceptionContext)
        {
            ExceptionContext = exceptionContext;
        }

        public static void ClearBindingExceptionContext()
        {
            ExceptionContext = string.Empty;
        }

        /// <summary>
        /// If the first search finds nothing, it is repeated with EnableLog switched on, then off
        /// again; a result that is still null throws MissingMemberException.
        /// </summary>
        public static object GetDataContext(object parent)
        {
            var dataContext = TryFindDataContext(parent);

            if (dataContext is null)
            {
                EnableLog = true;
                dataContext = TryFindDataContext(parent);
                EnableLog = false;
            }

            return dataContext ?? throw new MissingMemberException("Unable to find data context");
        }

        /// <summary>
        /// Climbs the element tree: element kinds that only forward go to their parent, parent
        /// control or parent panel, and the first ContentControl, layout or template host reached
        /// supplies the context. A ContentControl's Content ends the search even when it is null.
        /// An object of no listed kind yields null.
        /// </summary>
        public static object? TryFindDataContext(object? parent)
        {
            if (parent is null)
            {
                return null;
            }
            else if (parent is ContentControl contentControl)
            {
                return contentControl.Content;
            }
            else if (parent is FrameworkElement frameworkElement)
            {
                return TryFindDataContext(frameworkElement.Parent);
            }
            else if (parent is IItemsControlContent itemsControlContent)
            {
                return TryFindDataContext(itemsControlContent.ParentControl);
            }
            else if (parent is IPanelContent panelContent)
            {
                return TryFindDataContext(panelContent.ParentPanel);
            }
            else if (parent is ILayout layout)
            {
                return layout.DataContext;
            }
            else if (parent is IDataTemplateHost dataTemplateHost)
            {
                return dataTemplateHost.DataContext;
            }
            else if (parent is IControlTemplateHost controlTemplateHost)
            {
                return controlTemplateHost.DataContext;
            }

            return null;
        }

        /// <summary>
        /// The resource found under the key must be a Converter, whose ResolvedTypeName supplies
        /// the IValueConverter. On a miss, the lookup is repeated with ResourceTree logging on and
        /// then a binding exception is thrown.
        /// </summary>
        public static async Task<IValueConverter?> TryFindConverter(object parent, string converter)
        {
            IValueConverter? dataConverter = null;
            if (converter.Length == 0)
            {
                dataConverter = PassthroughConverter.Instance;
            }
            else
            {
                var converterResource = ResourceTree.FindResource(parent, converter) as Converter;
                if (converterResource is not null)
                {
                    dataConverter = await converterResource.ResolvedTypeName();
                }
                else
                {
                    ResourceTree.EnableLog = true;
                    ResourceTree.FindResource(parent, converter);
                    ResourceTree.EnableLog = false;
                    ThrowBindingException($"Invalid converter resource key '{converter}'.");
                }
            }

            return dataConverter;
        }

        /// <summary>
        /// Handles three forms. Empty text gives ControlTools.DefaultConverterParameter, "{x:Static
        /// ...}" and "{StaticResource ...}" are unwrapped and resolved, and any other text is
        /// passed on as the string itself. The lengths 10 and 16 are those of the two prefixes
        /// including their trailing space; subtracting one more character drops the closing brace.
        /// </summary>
        public static async Task<object?> TryFindConverterParameter(object parent, object dataContext, string converterParameter)
        {
            if (converterParameter.Length == 0)
            {
                return ControlTools.DefaultConverterParameter;
            }
            else if (converterParameter.StartsWith("{x:Static ") && converterParameter.EndsWith("}"))
            {
                return await TryFindStaticObjectConverterParameter(dataContext, converterParameter.Substring(10, converterParameter.Length - 11).Trim());
            }
            else if (converterParameter.StartsWith("{StaticResource ") && converterParameter.EndsWith("}"))
            {
                return TryFindStaticResourceConverterParameter(parent, converterParameter.Substring(16, converterParameter.Length - 17).Trim());
            }

            return converterParameter;
        }

        /// <summary>
        /// Expects "Assembly.Namespace;Type.Property": in each half, the text before the first dot
        /// is the assembly or type name and the rest is the namespace or property name. Example:
        /// "Lib.App.Values;Defaults.Margin" loads assembly "Lib", looks up type
        /// "App.Values.Defaults" and reads its public static property "Margin". Any other shape,
        /// including a half with no dot or a leading dot, returns the default parameter. A missing
        /// type, a missing property or a null value throws.
        /// </summary>
        public static async Task<object> TryFindStaticObjectConverterParameter(object dataContext, string converterParameter)
        {
            var staticParameterTokens = converterParameter.Split(";");
            if (staticParameterTokens.Length == 2)
            {
                var assemblyDetails = staticParameterTokens[0];
                var typeDetails = staticParameterTokens[1];

                int assemblySeparator = assemblyDetails.IndexOf('.');
                int typeSeparator = typeDetails.IndexOf('.');
                if (assemblySeparator > 0 && typeSeparator > 0)
                {
                    var assemblyName = assemblyDetails.Substring(0, assemblySeparator).Trim();
                    var namespaceName = assemblyDetails.Substring(assemblySeparator + 1).Trim();
                    var typeName = typeDetails.Substring(0, typeSeparator).Trim();
                    var propertyPath = typeDetails.Substring(typeSeparator + 1).Trim();

                    var assembly = await AssemblyManager.LoadByName(assemblyName, dataContext.GetType());

                    // With nothing after the assembly dot, as in "Lib.;Type.Prop", the type name
                    // is used without a namespace.
                    var fullTypeName = namespaceName.Length > 0 ? namespaceName + "." + typeName : typeName;

                    Type? type = assembly.GetType(fullTypeName);
                    if (type is null)
                    {
                        throw new TypeLoadException($"Type {fullTypeName} not found.");
                    }

                    PropertyInfo? staticProperty = type.GetProperty(propertyPath, BindingFlags.Public | BindingFlags.Static);
                    if (staticProperty is null)
                    {
                        throw new MissingMemberException($"Static property {propertyPath} not found in {type}.");
                    }

                    return staticProperty.GetValue(null) ?? throw new MissingMemberException($"Property {propertyPath} in {type} is not a valid object.");
                }
            }

            return ControlTools.DefaultConverterParameter;
        }

        public static object? TryFindStaticResourceConverterParameter(object parent, string converterParameter)
        {
            return ResourceTree.FindResource(parent, converterParameter);
        }

        /// <summary>
        /// Resolves each dotted part as a public property of the type reached so far. For
        /// "Address.City" on a Customer, it finds Customer.Address, then City on the declared type
        /// of Address. The list is empty for PropertyPath.Empty, and an unknown part throws with
        /// the path walked up to that part.
        /// </summary>
        public static List<PropertyInfo> GetPropertyPathFromStringPath(object dataContext, PropertyPath propertyPath)
        {
            Type dataType = dataContext.GetType();

            var Source = new List<PropertyInfo>();
            if (propertyPath != PropertyPath.Empty)
            {
                string testingPathString = string.Empty;
                Type testType = dataType;
                foreach (var part in propertyPath.Parts)
                {
                    if (testingPathString.Length > 0)
                    {
                        testingPathString += ".";
                    }
                    testingPathString += part;
                    PropertyInfo? prop = testType.GetProperty(part);
                    if (prop is null)
                    {
                        ThrowBindingException($"Property '{testingPathString}' not found in {testType}.");
                    }
                    else
                    {
                        Source.Add(prop);
                    }
                    testType = prop.PropertyType;
                }
            }

            return Source;
        }

        /// <summary>
        /// Follows the list from obj and returns the last value, or null as soon as any step yields
        /// null. The list must hold at least one property, because the first step runs before the
        /// count is tested; callers check Source.Count first.
        /// </summary>
        public static object? GetValueFromPropertyPath(List<PropertyInfo> propertyPath, object obj)
        {
            object? value = obj;
            int index = 0;
            do
            {
                object? next = propertyPath[index++].GetValue(value);
                if (next is null)
                {
                    return null;
                }

                value = next;
            } while (index < propertyPath.Count);

            return value;
        }

        /// <summary>
        /// Walks every property but the last to reach the owner, then sets the last one; if an
        /// intermediate value is null, nothing is written. A string aimed at a numeric property is
        /// parsed first: the floating types use the invariant culture, so "3.5" always gives 3.5,
        /// and the integer types use the current culture. A string that fails to parse leaves the
        /// property unchanged. A string for any other type, and any non-string value, is set as it
        /// is.
        /// </summary>
        public static void SetValueFromPropertyPath(List<PropertyInfo> propertyPath, object obj, object? value)
        {
            object targetObj = obj;
            int index = 0;
            while (index + 1 < propertyPath.Count)
            {
                object? next = propertyPath[index++].GetValue(targetObj);
                if (next is null)
                {
                    return;
                }

                targetObj = next;
            }

            PropertyInfo targetProp = propertyPath[index];
            Type targetType = targetProp.PropertyType;
            if (value is string bindingStringValue)
            {
                // Conversions required for string-based binding.
                if (targetType == typeof(int))
                {
                    if (int.TryParse(bindingStringValue, out var convertedValue))
                    {
                        targetProp.SetValue(targetObj, convertedValue);
                        return;
                    }
                }
                else if (targetType == typeof(long))
                {
                    if (long.TryParse(bindingStringValue, out var convertedValue))
                    {
                        targetProp.SetValue(targetObj, convertedValue);
                        return;
                    }
                }
                else if (targetType == typeof(short))
                {
                    if (short.TryParse(bindingStringValue, out var convertedValue))
                    {
                        targetProp.SetValue(targetObj, convertedValue);
                        return;
                    }
                }
                else if (targetType == typeof(sbyte))
                {
                    if (sbyte.TryParse(bindingStringValue, out var convertedValue))
                    {
                        targetProp.SetValue(targetObj, convertedValue);
                        return;
                    }
                }
                else if (targetType == typeof(uint))
                {
                    if (uint.TryParse(bindingStringValue, out var convertedValue))
                    {
                        targetProp.SetValue(targetObj, convertedValue);
                        return;
                    }
                }
                else if (targetType == typeof(ulong))
                {
                    if (ulong.TryParse(bindingStringValue, out var convertedValue))
                    {
                        targetProp.SetValue(targetObj, convertedValue);
                        return;
                    }
                }
                else if (targetType == typeof(ushort))
                {
                    if (ushort.TryParse(bindingStringValue, out var convertedValue))
                    {
                        targetProp.SetValue(targetObj, convertedValue);
                        return;
                    }
                }
                else if (targetType == typeof(byte))
                {
                    if (byte.TryParse(bindingStringValue, out var convertedValue))
                    {
                        targetProp.SetValue(targetObj, convertedValue);
                        return;
                    }
                }
                else if (targetType == typeof(double))
                {
                    if (double.TryParse(bindingStringValue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var convertedValue))
                    {
                        targetProp.SetValue(targetObj, convertedValue);
                        return;
                    }
                }
                else if (targetType == typeof(float))
                {
                    if (float.TryParse(bindingStringValue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var convertedValue))
                    {
                        targetProp.SetValue(targetObj, convertedValue);
                        return;
                    }
                }
                else
                {
                    targetProp.SetValue(targetObj, value);
                }
            }
            else
            {
                targetProp.SetValue(targetObj, value);
            }
        }

        /// <summary>
        /// An empty mode keeps the caller's default; any other unknown text throws through
        /// ThrowBindingException.
        /// </summary>
        private static int ParseMode<T>(string mode, int defaultMode)
        {
            switch (mode)
            {
                // Each mode sets the ReadSource and WriteSource bits that the update methods test.
                case "":
                    return defaultMode;
                case "OneWay":
                    return Binding<T>.OneWay;
                case "OneWayToSource":
                    return Binding<T>.OneWayToSource;
                case "TwoWay":
                    return Binding<T>.TwoWay;
                default:
                    ThrowBindingException($"Invalid binding mode {mode}");
                    return defaultMode;
            }
        }

        /// <summary>
        /// Pushes source to target; does nothing for Binding&lt;T&gt;.None or for a mode without
        /// the ReadSource bit.
        /// </summary>
        public static void UpdatePropertyFromSource<T>(Binding<T> binding)
        {
            if (binding != Binding<T>.None && ((binding.Mode & Binding<T>.ReadSource) != 0))
            {
                binding.Reader();
            }
        }

        /// <summary>
        /// Pushes target to source; does nothing for Binding&lt;T&gt;.None or for a mode without
        /// the WriteSource bit.
        /// </summary>
        public static void UpdateSourceFromProperty<T>(Binding<T> binding)
        {
            if (binding != Binding<T>.None && ((binding.Mode & Binding<T>.WriteSource) != 0))
            {
                binding.Writer();
            }
        }

        /// <summary>
        /// Bindings are collected first and then followed and read, so walking a path again, which
        /// changes the table, does not disturb the enumeration.
        /// </summary>
        private static void OnPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Requires a non-null sender that implements INotifyPropertyChanged: null throws
            // NullReferenceException, and any other type fails the cast.
            _ = (INotifyPropertyChanged)(sender ?? throw new NullReferenceException());

            // A sender that never had a binding installed is ignored.
            if (!BindingTable.ContainsKey(sender))
            {
                return;
            }

            var bindings = new List<IBinding>();
            foreach (var binding in BindingTable[sender])
            {
                // A null or empty name means that every property of the source has changed.
                if (string.IsNullOrEmpty(e.PropertyName) || IsPropertyMatch(binding, e.PropertyName))
                {
                    bindings.Add(binding);
                }
            }
            foreach (var binding in bindings)
            {
                // The object that now stands further along the path is watched as well, so a
                // replaced intermediate object keeps the binding current.
                if (binding.GetNext(sender, out var nextBinding, out var nextSource))
                    InstallPropertyChangedHandler(nextBinding, nextSource);

                // ReadSource is taken from Binding<object> because IBinding carries no type
                // argument.
                if ((binding.Mode & Binding<object>.ReadSource) != 0)
                    binding.Reader();
            }
        }

        /// <summary>
        /// Matches on any part of the binding's path, not only its first: for a binding on
        /// "Customer.Name", a change of "Name" on the sender also matches.
        /// </summary>
        private static bool IsPropertyMatch(IBinding binding, string propertyName)
        {
            foreach (var part in binding.PropertyPath.Parts)
            {
                if (part == propertyName)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Public and shared by all callers; GetDataContext switches it on only for its retry.
        /// </summary>
        public static bool EnableLog = false;
        /// <summary>
        /// A single context string for the whole class, replaced by each binding under
        /// construction.
        /// </summary>
        private static string ExceptionContext = string.Empty;

        /// <summary>
        /// Maps each notifying source object to the bindings that read from it; static, so shared
        /// by every binding built through this class.
        /// </summary>
        private static Dictionary<object, List<IBinding>> BindingTable = new Dictionary<object, List<IBinding>>();

        /// <summary>
        /// Holds the layout given to AddRootLayout until AddPage attaches it; a second
        /// AddRootLayout before AddPage replaces the first.
        /// </summary>
        private static ILayout? LastRootLayout = null;

        public static void AddRootLayout(ILayout layout)
        {
            LastRootLayout = layout;
        }

        /// <summary>
        /// Must follow AddRootLayout. The pending layout is made a child of the page and then
        /// cleared, so each root layout is attached once, and a second AddPage without a new layout
        /// throws.
        /// </summary>
        public static void AddPage(ILayoutParent page)
        {
            var rootLayout = LastRootLayout ?? throw new InvalidOperationException($"A root layout is expected for {page}");
            rootLayout.SetParent(page);
            LastRootLayout = null;
        }
    }
}
