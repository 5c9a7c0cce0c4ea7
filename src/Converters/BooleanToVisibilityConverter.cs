using System;
using System.Windows;
using System.Windows.Data;

namespace VAP_GUI.Converters
{
    /// <summary>
    /// When the value equals TriggerValue, the element is Hidden if IsHidden is set and Collapsed
    /// otherwise. Any other bool gives Visible.
    /// </summary>
    public class BooleanToVisibilityConverter : IValueConverter
    {
        /// <summary>
        ///     the boolean value that hides or collapses the element
        /// </summary>
        private bool triggerValue = false;

        public bool TriggerValue
        {
            get { return this.triggerValue; }
            set { this.triggerValue = value; }
        }

        private bool isHidden;

        /// <summary>
        ///     mode: if set to true, hides the element. otherwise it collapses it
        /// </summary>
        public bool IsHidden
        {
            get { return isHidden; }
            set { isHidden = value; }
        }

        private Object GetVisibility(Object value)
        {
            // this converter can only convert boolean values
            // the converter also simply ignores other boolean values that are not "triggerValue"
            if (value is bool)
            {
                bool b = (bool)value;

                // Both conditions reduce to b == TriggerValue. With TriggerValue false, a value of
                // false hides the element and true shows it.
                if ((b == true && TriggerValue == true && IsHidden == true)
                   || (b == false && TriggerValue == false && IsHidden == true))
                {
                    return Visibility.Hidden;
                }

                if ((b == true && TriggerValue == true && IsHidden == false)
                   || (b == false && TriggerValue == false && IsHidden == false)) 
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }

            // For non-bool input, UnsetValue makes WPF use the binding's fallback value or the
            // property's default.
            return DependencyProperty.UnsetValue;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return this.GetVisibility(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The converter supports one-way bindings only.
            throw new NotSupportedException();
        }
    }
}
