/*
 * Lets the user choose how to import a configuration: replace everything, merge everything, or
 * import only ticked profiles. Ticking boxes in the profile list adds profiles to or removes them
 * from a shared selection list, and rebinding a reused row re-ticks its box from that list. The
 * list can be used only while the selected-profiles option is chosen. Continue returns the mode
 * with a copy of the selection, but first requires at least one tick in selected-profiles mode.
 */
using CommunityToolkit.Maui.Views;
using PrireTix.Models;

namespace PrireTix.Popups;

public class ImportConfigurationResult
{
    public ImportConfigurationResult(ImportConfigurationPopup.ConfigurationImportMode mode, List<SessionProfile>? selectedProfiles = null)
    {
        Mode = mode;
        // A null selection becomes an empty list, so callers never receive null here.
        SelectedProfiles = selectedProfiles ?? new List<SessionProfile>();
    }

    public ImportConfigurationPopup.ConfigurationImportMode Mode { get; }
    public List<SessionProfile> SelectedProfiles { get; }
}

public partial class ImportConfigurationPopup : Popup<ImportConfigurationResult>
{
    public enum ConfigurationImportMode
    {
        ReplaceAll,
        MergeAll,
        SelectedProfiles
    }

    public enum ProfileImportConflictMode
    {
        Merge,
        Replace
    }

    private readonly List<SessionProfile> _profiles;
    /// <summary>
    /// Holds the ticked profiles in tick order, with no duplicates.
    /// </summary>
    private readonly List<SessionProfile> _selectedProfiles = new();

    public ImportConfigurationPopup(IEnumerable<SessionProfile> profiles)
    {
        InitializeComponent();
        _profiles = profiles.ToList();
        ProfilesCollectionView.ItemsSource = _profiles;

        // With no profiles, the selected-profiles option is disabled and labelled, and the list is
        // hidden.
        if (_profiles.Count == 0)
        {
            SelectedProfilesRadio.IsEnabled = false;
            SelectedProfilesRadio.Content = "Import Selected Profiles (none found)";
            SelectedProfilesDescription.IsVisible = false;
            ProfilesCollectionView.IsVisible = false;
        }
        else
        {
            ProfilesCollectionView.IsVisible = true;
            // The list is shown but stays disabled until the selected-profiles option is checked.
            ProfilesCollectionView.IsEnabled = false;
        }
    }

    private void OnModeChanged(object sender, CheckedChangedEventArgs e)
    {
        // A radio switch raises this event for the button being unchecked and for the one being
        // checked, so only the checked one is handled.
        if (!e.Value)
        {
            return;
        }

        ProfilesCollectionView.IsEnabled = SelectedProfilesRadio.IsChecked;
    }

    private void OnProfileCheckedChanged(object sender, CheckedChangedEventArgs e)
    {
        if (sender is not CheckBox checkBox || checkBox.BindingContext is not SessionProfile profile)
        {
            return;
        }

        if (e.Value)
        {
            // Setting IsChecked on a rebound row raises this handler again, so this check prevents
            // adding the same profile twice.
            if (!_selectedProfiles.Contains(profile))
            {
                _selectedProfiles.Add(profile);
            }
        }
        else
        {
            _selectedProfiles.Remove(profile);
        }
    }

    // A row the list reuses for another profile shows that profile's tick
    private void OnProfileBindingContextChanged(object sender, EventArgs e)
    {
        if (sender is CheckBox checkBox)
        {
            checkBox.IsChecked = checkBox.BindingContext is SessionProfile profile && _selectedProfiles.Contains(profile);
        }
    }

    private async void OnContinueClicked(object sender, EventArgs e)
    {
        // If neither of the first two options is checked, the mode falls to SelectedProfiles.
        var mode = ReplaceAllRadio.IsChecked
            ? ConfigurationImportMode.ReplaceAll
            : MergeAllRadio.IsChecked
                ? ConfigurationImportMode.MergeAll
                : ConfigurationImportMode.SelectedProfiles;

        if (mode == ConfigurationImportMode.SelectedProfiles && _selectedProfiles.Count == 0)
        {
            await Shell.Current.DisplayAlertAsync("Select Profiles", "Please select at least one profile to import.", "OK");
            return;
        }

        // Ticked profiles are passed in every mode, not only SelectedProfiles.
        await CloseAsync(new ImportConfigurationResult(mode, _selectedProfiles.ToList()));
    }

    private async void OnCancelClicked(object sender, EventArgs e)
    {
        await CloseAsync();
    }
}
