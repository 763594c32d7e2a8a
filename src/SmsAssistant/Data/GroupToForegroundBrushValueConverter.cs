/*
 * Picks the text brush for a group by its member count: an empty group gets the app's
 * PhoneDisabledBrush resource, any other group a new white brush, and a value that is not a
 * PersonGroup yields null.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
namespace SmsAssistant.Data
{
    public class GroupToForegroundBrushValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            PersonGroup group = value as PersonGroup;
            Object retVal = null;
            if (group != null)
            {
                if (group.Count == 0)
                {
                    retVal = (SolidColorBrush)Application.Current.Resources["PhoneDisabledBrush"];
                }
                else
                {
                    retVal = new SolidColorBrush(Colors.White);
                }
            }

            return retVal;
        }
        /// <summary>
        /// Binding is one-way only; converting a brush back to a group is not supported and throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
