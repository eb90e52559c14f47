using System.Globalization;
using Microsoft.Maui.Controls;

namespace Boardmaker.AppHostServices.ViewModels;

public partial class BoolToObjectConverter<T>
{
    /// <summary>
    /// True for a value equal to TrueObject, false for anything else.
    /// </summary>
    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return Equals(value, TrueObject);
    }
}
