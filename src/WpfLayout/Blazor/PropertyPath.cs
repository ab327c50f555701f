/*
 * Holds a dotted property path both as its text and as trimmed parts, which BindingTree uses to
 * walk properties and to match change notifications. Equality compares the parts only, in order.
 */
namespace WpfLayout.Blazor
{
    public class PropertyPath : IEquatable<PropertyPath>
    {
        /// <summary>
        /// Shared instance with no parts and empty text; BindingTree tests for it by reference.
        /// </summary>
        public static readonly PropertyPath Empty = new PropertyPath();

        public List<string> Parts { get; } = new List<string>();

        private PropertyPath()
        {
            Path = string.Empty;
        }

        /// <summary>
        /// Splits on dots and trims each part, so "Customer . Name" gives the parts "Customer" and
        /// "Name", while Path keeps the text as given.
        /// </summary>
        public PropertyPath(string path)
        {
            if (path.Length == 0)
            {
                throw new ArgumentException($"{nameof(path)}");
            }

            Path = path;
            var pathParts = path.Split(".");
            foreach (var pathPart in pathParts)
            {
                var thisPart = pathPart.Trim();
                Parts.Add(thisPart);
            }
        }

        /// <summary>
        /// Builds the tail of a path from startIndex: "A.B.C" with 1 gives Path "B.C" and the parts
        /// B and C. A start at or past the part count throws.
        /// </summary>
        public PropertyPath(PropertyPath propertyPath, int startIndex)
        {
            var pathParts = propertyPath.Path.Split(".");
            if (pathParts.Length <= startIndex)
            {
                throw new ArgumentException($"{nameof(startIndex)}");
            }

            Path = string.Empty;
            for (int index = startIndex; index < pathParts.Length; index++)
            {
                var thisPart = pathParts[index].Trim();

                if (Path.Length > 0)
                {
                    Path = Path + ".";
                }

                Path = Path + thisPart;
                Parts.Add(thisPart);
            }
        }

        public string Path { get; }

        public bool Equals(PropertyPath? other)
        {
            if (other is null)
            {
                return false;
            }

            if (Parts.Count != other.Parts.Count)
            {
                return false;
            }

            for (int index = 0; index < Parts.Count; index++)
            {
                if (Parts[index] != other.Parts[index])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Joins the parts with "*", so the result differs from Path: "A.B" prints as "A*B".
        /// </summary>
        public override string ToString()
        {
            string str = string.Empty;
            for(int index = 0; index < Parts.Count; index++)
            {
                if (str.Length > 0)
                {
                    str += "*";
                }
                str += Parts[index];
            }
            return str;
        }
    }
}
