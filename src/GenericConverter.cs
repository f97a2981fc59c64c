/*
 * Converts request text to a requested type with the framework's type converters, under the
 * invariant culture so that numbers and dates read the same on any server.
 */
using System.ComponentModel;
using System.Globalization;

namespace Quasar.Common.AspNetCore;

public static class GenericConverter
{
    /// <summary>
    /// Returns false and leaves the default when the text does not convert to T.
    /// </summary>
    public static bool TryParse<T>(string text, out T? value)
    {
        try
        {
            value = (T?)TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(null, CultureInfo.InvariantCulture, text);
            return true;
        }
        catch (Exception)
        {
            // Converters report bad text with several exception types (format, argument, not
            // supported), and a null result cannot be cast to a value type.
            value = default;
            return false;
        }
    }
}
