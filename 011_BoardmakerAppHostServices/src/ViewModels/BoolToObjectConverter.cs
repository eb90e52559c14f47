/*
 * Maps a bound bool to one of two objects of type T, each set once when the converter is created.
 */
using AppHostServices = Boardmaker.AppHostServices;
using System.Globalization;
using Microsoft.Maui.Controls;

namespace Boardmaker.AppHostServices.ViewModels;

public partial class BoolToObjectConverter<T> : IValueConverter
{
    public required T TrueObject { get; init; }
    public required T FalseObject { get; init; }

    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Both null and false select FalseObject.
        return (bool?)value == true ? TrueObject : FalseObject;
    }
} // class
