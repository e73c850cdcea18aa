/*
 * Edits session settings in a popup: the settings passed in seed a view model used as the binding
 * context, Save closes with that view model's updated settings, and Cancel closes with none.
 */
using CommunityToolkit.Maui.Views;
using PrireTix.Models;
using PrireTix.ViewModels;

namespace PrireTix.Popups;

public partial class SettingsPopup : Popup<SessionSettings>
{
    public SettingsPopup(SessionSettings settings)
    {
        InitializeComponent();
        BindingContext = new SettingsControlViewModel { CurrentSettings = settings };
    }

    private async void OnCancelClicked(object sender, EventArgs e)
    {
        await Task.Delay(50);
        await CloseAsync();
    }

    private async void OnSaveClicked(object sender, EventArgs e)
    {
        await Task.Delay(50);
        // Save closes only while the binding context is still that view model; otherwise the popup
        // stays open.
        if (BindingContext is SettingsControlViewModel vm)
        {
            var updatedSettings = vm.GetUpdatedSettings();
            await CloseAsync(updatedSettings);
        }
    }
}
