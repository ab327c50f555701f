/*
 * An immutable description of a data binding: property path, converter name and parameter, data
 * context, mode flags, target name, and reader and writer callbacks. None is a shared empty
 * instance for each T, built by the private constructor. IsEmpty is true only when the path,
 * converter and parameter are all empty. GetNext walks the path one step by reflection. It reads
 * the first part from the source and returns a copy of this binding whose data context is the
 * value just read.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace WpfLayout.Blazor
{
    public class Binding<T>:IBinding
    {
        /// <annotation>
        /// Builds the empty binding used for None.
        /// </annotation>
        private Binding()
        {
            this.PropertyPath = WpfLayout.Blazor.PropertyPath.Empty;
            this.Converter = string.Empty;
            this.ConverterParameter = string.Empty;
            this.DataContext = null;
            // Mode 0 has neither the ReadSource nor the WriteSource bit set.
            this.Mode = 0;
            this.TargetName = string.Empty;
            // No-op delegates let callers invoke Reader and Writer on None without a null check.
            this.Reader = new Action(()=>{});
            this.Writer = new Action(()=>{});
        }

        public Binding(
            PropertyPath propertyPath,
            string converter,
            string converterParameter,
            object? dataContext,
            int mode,
            string targetName,
            Action reader,
            Action writer)
        {
            this.PropertyPath = propertyPath;
            this.Converter = converter;
            this.ConverterParameter = converterParameter;
            this.DataContext = dataContext;
            this.Mode = mode;
            this.TargetName = targetName;
            this.Reader = reader;
            this.Writer = writer;
        }

        public PropertyPath PropertyPath { get; }
        public string Converter { get; }
        public string ConverterParameter { get; }

        /// <summary>
        /// DataContext, Mode, TargetName and the delegates play no part, so a binding with only a
        /// data context still counts as empty.
        /// </summary>
        public bool IsEmpty
        {
            get{
                return IsEmptyBinding(
                    this.PropertyPath,
                    this.Converter,
                    this.ConverterParameter);
            }
        }

        public object? DataContext { get; }

        public int Mode { get; }

        public string TargetName { get; }

        public Action Reader { get; }
        public Action Writer { get; }

        /// <summary>
        /// The static initializer runs once per closed type, so Binding&lt;int&gt;.None and
        /// Binding&lt;string&gt;.None are different objects.
        /// </summary>
        public static Binding<T> None
        {
            get;
        } = new Binding<T>();

        public static bool IsEmptyBinding(
            PropertyPath propertyPath, string converter, string converterParameter)
        {
            return
                propertyPath == PropertyPath.Empty &&
                converter.Length == 0 &&
                converterParameter.Length == 0;
        }

        /// <summary>
        /// Returns true if the returned value is valid.
        /// </summary>
        public bool GetNext(object source, out IBinding?nextBinding, out object? nextSource)
        {
            var parts = this.PropertyPath.Parts;
            // Only paths of two or more parts take a step; a single-part path returns false, which
            // leaves the last property to the caller.
            if (parts.Count > 1)
            {
                var part = parts[0];
                // A missing property and a null value both fall through to the false result with
                // both outputs null.
                var property = source.GetType().GetProperty(part);
                if (property != null)
                {
                    var value = property.GetValue(source);
                    if (value != null)
                    {
                        // The new path comes from this one with an offset of 1. Every other field
                        // is copied unchanged, apart from the data context, which becomes the
                        // value just read.
                        var nextPropertyPath = new PropertyPath(this.PropertyPath, 1);
                        nextBinding =
                            new Binding<T>(
                                nextPropertyPath,
                                this.Converter,
                                this.ConverterParameter,
                                value,
                                this.Mode,
                                this.TargetName,
                                this.Reader,
                                this.Writer);
                        nextSource = value;
                        return true;
                    }
                }
            }
            nextBinding = null;
            nextSource = null;
            return false;
        }

        /// <summary>
        /// The modes are bit flags: OneWay is 1, OneWayToSource is 2, and TwoWay is 1 | 2 = 3.
        /// </summary>
        public const int ReadSource = 1;
        public const int WriteSource = 2;
        public const int OneWay = ReadSource;
        public const int OneWayToSource = WriteSource;
        public const int TwoWay = ReadSource | WriteSource;
    }
}
