/*
 * Value converters that turn view-model booleans, player genders, a selected player and skill
 * levels into the values bindings need: colours, opacities, a row span or a flipped bool. Only
 * InverseBoolConverter converts back; the others throw NotSupportedException, so they suit one-way
 * bindings only.
 */
using System.Globalization;
using PrireTix.Models.Enums;

namespace PrireTix.Converters;

// true <-> false
public class InverseBoolConverter : IValueConverter
{
    /// <summary>
    /// Anything but a boxed true, null included, becomes true, so the same test serves both
    /// directions.
    /// </summary>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value is not true;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => value is not true;
}

// true: the primary colour; false: the secondary colour
public class BoolToColourConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? Colors.DodgerBlue : Colors.LightGray;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

// The name colour of a player's gender
public class GenderToColourConverter : IValueConverter
{
    /// <summary>
    /// Every value other than Gender.Male, null included, gets HotPink.
    /// </summary>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is Gender.Male ? Colors.DeepSkyBlue : Colors.HotPink;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

// Whether the bound (selected) player is the player given as parameter
public class SelectedPlayerConverter : IValueConverter
{
    /// <summary>
    /// A null selection never matches, even against a null parameter. Otherwise object.Equals
    /// decides, which means reference identity unless the type overrides Equals.
    /// </summary>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value != null && Equals(value, parameter);

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

// true: fully visible; false: faded
public class TrueToOpacityConverter : IValueConverter
{
    /// <summary>
    /// Null or any non-bool value counts as false here and is faded, whereas
    /// FalseToOpacityConverter shows the same value at full opacity.
    /// </summary>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? 1.0 : 0.45;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

// false: fully visible; true: faded
public class FalseToOpacityConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? 0.45 : 1.0;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

// true: spans two rows; false: one
public class RowSpanConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? 2 : 1;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

// Skill level 0-10 as a colour from red (0) to green (10)
public class SkillToColourConverter : IValueConverter
{
    /// <summary>
    /// The hue runs over the first third of the colour wheel: level 0 gives hue 0 (red), 5 gives
    /// 1/6 (yellow) and 10 gives 1/3 (green). Levels outside 0-10 are not clamped.
    /// </summary>
    public static Color GetColour(int level) => Color.FromHsla(level / 30.0, 0.75, 0.45);

    /// <summary>
    /// A value that is not an int, such as null, is treated as level 0 and shown red.
    /// </summary>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        GetColour(value is int level ? level : 0);

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
