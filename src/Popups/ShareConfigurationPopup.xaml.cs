/*
 * Asks whether to share or export the whole configuration or only chosen session profiles, and
 * returns the choice as a ShareConfigurationResult. Radio buttons set the mode and show the
 * profile list only in profile mode. Check boxes in each list row add and remove profiles in
 * SelectedProfiles, which outlives the reused rows. The action button closes with the mode and a
 * copy of those profiles and refuses profile mode with none ticked; Cancel closes with no result.
 */
using CommunityToolkit.Maui.Views;
using PrireTix.Models;

namespace PrireTix.Popups;

public sealed class ShareConfigurationResult
{
    public ShareConfigurationResult(
        ShareConfigurationPopup.ConfigurationShareMode mode,
        IEnumerable<SessionProfile> selectedProfiles)
    {
        Mode = mode;
        // ToList copies the sequence, so later ticks or unticks don't change the result's list.
        SelectedProfiles = selectedProfiles.ToList();
    }

    public ShareConfigurationPopup.ConfigurationShareMode Mode { get; }

    public List<SessionProfile> SelectedProfiles { get; }
}

public partial class ShareConfigurationPopup : Popup<ShareConfigurationResult>
{
    public enum ConfigurationShareMode
    {
        FullConfiguration,
        SelectedProfiles
    }

    private readonly List<SessionProfile> _profiles;

    /// <summary>
    /// Starts at FullConfiguration, so closing without touching the radios returns the
    /// whole-configuration mode.
    /// </summary>
    public ConfigurationShareMode SelectedMode { get; private set; } = ConfigurationShareMode.FullConfiguration;

    public List<SessionProfile> SelectedProfiles { get; } = new();

    public ShareConfigurationPopup(IEnumerable<SessionProfile> profiles, bool isDesktop)
    {
        InitializeComponent();

        _profiles = profiles.ToList();
        ProfilesCollectionView.ItemsSource = _profiles;
        ProfilesCollectionView.ItemTemplate = new DataTemplate(CreateProfileItemView);

        // With no profiles, the profile radio button is disabled, so profile mode can't be chosen
        // from it and SelectedProfiles stays empty.
        if (_profiles.Count == 0)
        {
            SelectedProfilesRadio.IsEnabled = false;
            SelectedProfilesRadio.Content = "Selected Profiles (none found)";
            SelectedProfilesDescription.IsVisible = false;
        }

        // isDesktop changes only the wording; the behaviour is the same either way.
        TitleLabel.Text = isDesktop ? "Export Configuration" : "Share Configuration";
        PromptLabel.Text = isDesktop
            ? "What would you like to export?"
            : "What would you like to share?";
        ActionButton.Text = isDesktop ? "Export" : "Share";
    }

    private object CreateProfileItemView()
    {
        var checkBox = new CheckBox { VerticalOptions = LayoutOptions.Center };
        Grid.SetColumn(checkBox, 0);
        // Both handlers are attached once per created row; the row's binding context, not the
        // check box itself, ties a tick to a profile.
        checkBox.CheckedChanged += OnProfileCheckedChanged;
        checkBox.BindingContextChanged += OnProfileBindingContextChanged;

        var nameLabel = new Label
        {
            FontSize = 16,
            VerticalOptions = LayoutOptions.Center,
            Margin = new Thickness(8, 0)
        };
        Grid.SetColumn(nameLabel, 1);
        nameLabel.SetBinding(Label.TextProperty, new Binding("TemplateName"));

        var summaryLabel = new Label
        {
            FontSize = 13,
            Opacity = 0.7,
            VerticalOptions = LayoutOptions.Center
        };
        Grid.SetColumn(summaryLabel, 2);
        summaryLabel.SetBinding(Label.TextProperty, new Binding("AttendanceSummary"));

        var grid = new Grid
        {
            Padding = new Thickness(4, 8),
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            }
        };
        grid.Children.Add(checkBox);
        grid.Children.Add(nameLabel);
        grid.Children.Add(summaryLabel);
        return grid;
    }

    private void OnModeChanged(object? sender, CheckedChangedEventArgs e)
    {
        // Unchecked events return early, so only the button that becomes checked sets the mode.
        if (!e.Value)
        {
            return;
        }

        if (ReferenceEquals(sender, FullConfigurationRadio))
        {
            SelectedMode = ConfigurationShareMode.FullConfiguration;
            ProfilesCollectionView.IsVisible = false;
        }
        else if (ReferenceEquals(sender, SelectedProfilesRadio))
        {
            SelectedMode = ConfigurationShareMode.SelectedProfiles;
            ProfilesCollectionView.IsVisible = true;
        }
    }

    private async void OnActionClicked(object? sender, EventArgs e)
    {
        // Profile mode with nothing ticked shows an alert and keeps the popup open; full mode
        // passes SelectedProfiles along even if ticks remain from an earlier switch.
        if (SelectedMode == ConfigurationShareMode.SelectedProfiles && SelectedProfiles.Count == 0)
        {
            await Shell.Current.CurrentPage.DisplayAlertAsync(
                "No Profiles Selected",
                "Please select at least one session profile to share.",
                "OK");
            return;
        }

        await CloseAsync(new ShareConfigurationResult(SelectedMode, SelectedProfiles));
    }

    private async void OnCancelClicked(object? sender, EventArgs e)
    {
        await CloseAsync();
    }

    private void OnProfileCheckedChanged(object? sender, CheckedChangedEventArgs e)
    {
        if (sender is not CheckBox checkBox || checkBox.BindingContext is not SessionProfile profile)
        {
            return;
        }

        if (e.Value)
        {
            // The Contains check keeps each profile in the list at most once, even if
            // CheckedChanged fires again for a profile already listed.
            if (!SelectedProfiles.Contains(profile))
            {
                SelectedProfiles.Add(profile);
            }
        }
        else
        {
            SelectedProfiles.Remove(profile);
        }
    }

    // A row the list reuses for another profile shows that profile's tick
    private void OnProfileBindingContextChanged(object? sender, EventArgs e)
    {
        if (sender is CheckBox checkBox)
        {
            // Setting IsChecked here may raise CheckedChanged, which then sees the new profile
            // with a tick that already matches SelectedProfiles, so rebinding a row never adds or
            // drops a selection.
            checkBox.IsChecked = checkBox.BindingContext is SessionProfile profile && SelectedProfiles.Contains(profile);
        }
    }
}
