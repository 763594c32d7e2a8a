/*
 * Picks a background brush for a bound PersonGroup: the app-wide PhoneChromeBrush resource when
 * the group has no members, PhoneAccentBrush when it has any, and null for a value that is not a
 * PersonGroup.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Data;

namespace SmsAssistant.Data
{
    public class GroupToBackgroundBrushValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            PersonGroup group = value as PersonGroup;
            // Stays null unless the value casts to PersonGroup, so a null or other-typed binding
            // source returns null.
            object brush = null;
            if (group != null)
            {
                // For example, a group with Count 0 gets the chrome brush, and one with Count 3
                // gets the accent brush.
                if (group.Count == 0)
                {
                    brush = (SolidColorBrush)Application.Current.Resources["PhoneChromeBrush"];
                }
                else
                {
                    brush = (SolidColorBrush)Application.Current.Resources["PhoneAccentBrush"];
                }
            }
            return brush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
