/*
 * Attribute recording a source type and a target type, both fixed at construction.
 */
namespace System.Windows.Data
{
    public class ValueConversionAttribute : Attribute
    {
        public ValueConversionAttribute(Type sourceType, Type targetType)
        {
            this.SourceType = sourceType;
            this.TargetType = targetType;
        }

        public Type SourceType { get; }
        public Type TargetType { get; }
    }
}
