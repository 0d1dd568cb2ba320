/*
 * Supplies a WPF binding converter that maps a bool to element visibility, for one-way bindings
 * only.
 */
using System;
using System.Web;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.CompilerServices;
using ICSharpCode.SharpZipLib;
using System.Windows;
using Newtonsoft.Json;
using EvriVio.Setup.Service;
using System.Windows.Data;
using System.Globalization;
using EvriVio.Setup.Utils;
using System.Management;
using System.Windows.Forms;


namespace EvriVio.Setup.UIInteraction
{
    public class Converter { }

    public class BoolConvertVisibility : IValueConverter
    {
        /// <summary>
        /// true gives Visible and false gives Collapsed; null also gives Visible, and a non-bool
        /// value throws InvalidCastException when unboxed.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture)
        {
            if (value != null) { return (bool)value ? Visibility.Visible : Visibility.Collapsed; }
            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType,
                                  object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
