/*
 * A MAUI content view whose contents come from its paired XAML markup.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace PrireTix.Controls;

public partial class SettingsControl : ContentView
{
    public SettingsControl()
    {
        // Builds the XAML-declared contents; named elements are unset before this runs.
        InitializeComponent();
    }
}
