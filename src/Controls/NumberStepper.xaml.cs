/*
 * An integer stepper: minus and plus taps change Value by one within Minimum and Maximum. Every
 * change to Value, from a tap or from the two-way binding, refreshes the label through the
 * property-changed callback.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace PrireTix.Controls;

public partial class NumberStepper : ContentView
{
    public static readonly BindableProperty ValueProperty =
        BindableProperty.Create(nameof(Value), typeof(int), typeof(NumberStepper), defaultValue: 0, BindingMode.TwoWay, propertyChanged: OnValueChanged);

    public static readonly BindableProperty MinimumProperty =
        BindableProperty.Create(nameof(Minimum), typeof(int), typeof(NumberStepper), 0, BindingMode.OneWay);

    /// <summary>
    /// Maximum defaults to 0, like Minimum, so the plus tap does nothing until Maximum is set above
    /// Value.
    /// </summary>
    public static readonly BindableProperty MaximumProperty =
        BindableProperty.Create(nameof(Maximum), typeof(int), typeof(NumberStepper), 0, BindingMode.OneWay);

    public NumberStepper()
    {
        InitializeComponent();
        // The property-changed callback does not run for the default value, so this call makes the
        // label show the initial 0.
        UpdateDisplay();
    }

    private static void OnValueChanged(BindableObject bindable, object oldValue, object newValue)
    {
        NumberStepper stepper = (NumberStepper)bindable;

        stepper.UpdateDisplay();
    }

    public int Value
    {
        get => (int)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    private void UpdateDisplay()
    {
        ValueLabel.Text = Value.ToString(CultureInfo.CurrentCulture);
    }

    private void OnMinusTapped(object sender, EventArgs e)
    {
        // Bounds are checked only on taps, so a value set through the binding outside the range is
        // kept as it is.
        if (Value > Minimum)
        {
            Value--;
        }
    }

    private void OnPlusTapped(object sender, EventArgs e)
    {
        if (Value < Maximum)
        {
            Value++;
        }
    }

    public int Minimum
    {
        get => (int)GetValue(MinimumProperty);
        set => SetValue(MinimumProperty, value);
    }

    public int Maximum
    {
        get => (int)GetValue(MaximumProperty);
        set => SetValue(MaximumProperty, value);
    }
}
