using System;

namespace System.Windows
{
    #region Value types

    /// <summary>
    /// Describes the radii of the corners of a <see cref="T:System.Windows.Rectangle" />.
    /// </summary>
    public struct CornerRadius : IEquatable<CornerRadius>
    {
        /// <summary>
        /// Parameterless struct constructor needs C# 10; it gives the same all-zero state as
        /// default.
        /// </summary>
        public CornerRadius()
        {
            TopLeft = 0.0;
            TopRight = 0.0;
            BottomRight = 0.0;
            BottomLeft = 0.0;
        }

        public CornerRadius(double uniformLength)
        {
            TopLeft = uniformLength;
            TopRight = uniformLength;
            BottomRight = uniformLength;
            BottomLeft = uniformLength;
        }

        public CornerRadius(double topLeft, double topRight, double bottomRight, double bottomLeft)
        {
            TopLeft = topLeft;
            TopRight = topRight;
            BottomRight = bottomRight;
            BottomLeft = bottomLeft;
        }

        /// <summary>
        /// Gets or sets a value that is equal to the radius of the top-left corner of a <see cref="T:System.Windows.Rectangle" />.
        /// </summary>
        /// 
        /// <returns>
        /// A value that is equal to the radius of the top-left corner of the rectangle.
        /// </returns>
        public double TopLeft { get; set; }

        /// <summary>
        /// Gets or sets a value that is equal to the radius of the top-right corner of a <see cref="T:System.Windows.Rectangle" />.
        /// </summary>
        /// 
        /// <returns>
        /// A value that is equal to the radius of the top-right corner of the rectangle.
        /// </returns>
        public double TopRight { get; set; }

        /// <summary>
        /// Gets or sets a value that is equal to the radius of the bottom-right corner of a <see cref="T:System.Windows.Rectangle" />.
        /// </summary>
        /// 
        /// <returns>
        /// A value that is equal to the radius of the bottom-right corner of the rectangle.
        /// </returns>
        public double BottomRight { get; set; }

        /// <summary>
        /// Gets or sets a value that is equal to the radius of the bottom-left corner of a <see cref="T:System.Windows.Rectangle" />.
        /// </summary>
        /// 
        /// <returns>
        /// A value that is equal to the radius of the bottom-left corner of the rectangle.
        /// </returns>
        public double BottomLeft { get; set; }

        /// <summary>
        /// Gets a value that indicates whether all the corners of a <see cref="T:System.Windows.Rectangle" /> object are set to and whether these corners are right-angled.
        /// </summary>
        /// 
        /// <returns>
        /// true if all of the rectangle corners are set to 
        ///             <see cref="T:System.Windows.CornerRadius" /> and if they are right-angled corners; otherwise, false.
        /// </returns>
        public bool IsDefault
        {
            get
            {
                // Exact floating-point comparison: a tiny nonzero radius such as 1e-9 is not
                // default.
                return TopLeft == 0.0 && TopRight == 0.0 && BottomRight == 0.0 && BottomLeft == 0.0;
            }
        }

        /// <summary>
        /// Gets a value that indicates whether a <see cref="T:System.Windows.Controls.Border" />:= object's <see cref="T:System.Windows.CornerRadius" /> is the same radius for each corner.
        /// </summary>
        /// 
        /// <returns>
        /// true if the corners on the border are uniform; otherwise, false.
        /// </returns>
        public bool IsUniformLength
        {
            get
            {
                // Also exact; (2, 2, 2, 2.0000001) is not uniform.
                return TopLeft == TopRight && TopRight == BottomRight && BottomRight == BottomLeft;
            }
        }

        /// <summary>
        /// Describes the addition of one <see cref="T:System.Windows.CornerRadii" /> to another <see cref="T:System.Windows.CornerRadii" />.
        /// </summary>
        /// <param name="cornerRadius1">The first <see cref="T:System.Windows.CornerRadius" /> used in the operation.  </param><param name="cornerRadius2">A second <see cref="T:System.Windows.CornerRadius" /> used in the operation.  </param>
        /// <returns>
        /// The summed result of both <see cref="T:System.Windows.CornerRadius" /> radii.
        /// </returns>
        public static CornerRadius operator +(CornerRadius cornerRadius1, CornerRadius cornerRadius2)
        {
            // Adds corner by corner: (1,2,3,4) + (1,1,1,1) gives (2,3,4,5).
            return new CornerRadius(cornerRadius1.TopLeft + cornerRadius2.TopLeft,
                cornerRadius1.TopRight + cornerRadius2.TopRight, cornerRadius1.BottomRight + cornerRadius2.BottomRight,
                cornerRadius1.BottomLeft + cornerRadius2.BottomLeft);
        }

        /// <summary>
        /// Returns a value that indicates whether this instance of a <see cref="T:System.Windows.CornerRadius" /> is equal in value to a specified object.
        /// </summary>
        /// <param name="other">A <see cref="T:System.Windows.CornerRadius" /> to compare with this instance of a CornerRadii.</param>
        /// 
        /// <returns>
        /// true if the two <see cref="T:System.Windows.CornerRadius" /> objects are equal; otherwise, false.
        /// </returns>
        public bool Equals(CornerRadius other)
        {
            // double.Equals treats NaN as equal to NaN, unlike the == used by IsDefault and
            // IsUniformLength.
            if (TopLeft.Equals(other.TopLeft) && TopRight.Equals(other.TopRight) &&
                BottomRight.Equals(other.BottomRight))
                return BottomLeft.Equals(other.BottomLeft);
            else
                return false;
        }
    }

    #endregion
}
