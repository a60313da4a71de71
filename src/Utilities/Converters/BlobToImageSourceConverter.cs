using System;
using System.Globalization;
using System.IO;
using Xamarin.Forms;

namespace DrameNex.Utilities.Converters
{
    /// <summary>
    /// byte[] -> ImageSource; each load reads a fresh stream over the bytes. Null stays null.
    /// </summary>
    public class BlobToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is byte[] bytes))
                return null;
            return ImageSource.FromStream(() => new MemoryStream(bytes));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
