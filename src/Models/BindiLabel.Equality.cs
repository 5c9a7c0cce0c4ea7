/*
 * Gives BindiLabel value equality: two labels are equal when base.Equals agrees and their Name, X,
 * Y, Width, Height and Margin match, and GetHashCode mixes the same members so that equal labels
 * hash alike.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace VAP_GUI.Models
{
    public partial class BindiLabel
    {
        public override bool Equals(object obj)
        {
            var point = obj as BindiLabel;
            // The as-cast yields null for any other type, so such objects compare unequal.
            return point != null &&
                     base.Equals(obj) &&
                     Name == point.Name &&
                     X == point.X &&
                     Y == point.Y &&
                     Width == point.Width &&
                     Height == point.Height &&
                     Margin.Equals(point.Margin);
        }

        public override int GetHashCode()
        {
            var hashCode = -1455274179;
            // Each step multiplies and adds, wrapping on overflow in C#'s default unchecked
            // context.
            hashCode = hashCode * -1521134295 + base.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Name);
            hashCode = hashCode * -1521134295 + X.GetHashCode();
            hashCode = hashCode * -1521134295 + Y.GetHashCode();
            hashCode = hashCode * -1521134295 + Width.GetHashCode();
            hashCode = hashCode * -1521134295 + Height.GetHashCode();
            hashCode = hashCode * -1521134295 + Margin.GetHashCode();
            return hashCode;
        }
    }
}
