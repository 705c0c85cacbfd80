using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Cirrious.CrossCore.Converters;

namespace RalsaLix.Droid.Services
{
    /// <summary>
    /// Shows a scanned code on one line: the line breaks and runs of spaces a scanner leaves in
    /// it become single spaces.
    /// </summary>
    public class QrCodeCleanerValueConverter : MvxValueConverter<string, string>
    {
        protected override string Convert(string value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? null : Regex.Replace(value, @"\s+", " ").Trim();
        }
    }
}
