using PrireTix.Controls;
using PrireTix.Controls.Util;
using PrireTix.Models;
using PrireTix.Popups;
using PrireTix.ViewModels;

using CommunityToolkit.Maui.Extensions;



namespace PrireTix.Views;


public partial class PlayersPage : ContentPage
{
    public PlayersPage(PlayersPageViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
        // The view model only raises the request, and the page opens the popup through
        // ShowPopupAsync.
        vm.EditPlayerRequested += OnEditPlayerRequested;
    }

    private async void OnAddPlayerTapped(object? sender, TappedEventArgs e)
    {
        await AddPlayerAsync();
    }

    private async Task AddPlayerAsync()
    {
        // With any other binding context, adding does nothing.
        if (BindingContext is not PlayersPageViewModel vm)
        {
            return;
        }

        // 1. Create a NEW, EMPTY player for the popup
        var newPlayer = new Player();

        // 2. Instantiate the popup
        var popup = new PlayerEditorPopup(newPlayer, isNewPlayer: true)
        {
            ShowDestinationOptions = false,
            ExistingPlayers = vm.MasterRoster // Give it the full list for validation
        };

        // 3. Show the popup and wait for its result
        var result = await this.ShowPopupAsync<PlayerEditorResult>(popup);

        // 4. Handle the confirmed result to call the AddPlayer method
        if (result?.Result is not { } editorResult)
        {
            // User cancelled by tapping outside or back button
            return;
        }

        // 5. Call the AddPlayer method in the ViewModel and pass the new data
        vm.AddPlayer(
            editorResult.Player.Name,
            editorResult.Player.Gender,
            editorResult.Player.SkillLevel);
    }
    /// <summary>
    /// Async void because it is an event handler, so an exception here never reaches the view model
    /// that raised the request.
    /// </summary>
    private async void OnEditPlayerRequested(EditablePlayerViewModel editable)
    {
        if (BindingContext is not PlayersPageViewModel vm)
        {
            return;
        }

        // 1. Show the Popup (passing the underlying Player object)
        var popup = new PlayerEditorPopup(editable.Player, isNewPlayer: false)
        {
            ExistingPlayers = vm.MasterRoster // Pass context for name validation
        };

        var result = await this.ShowPopupAsync<PlayerEditorResult>(popup);

        // 2. Handle dismissal
        if (result is not { WasDismissedByTappingOutsideOfPopup: false, Result: { } editorResult })
        {
            // Tapping outside counts as a cancel even when a result came back, so nothing is
            // changed.
            return;
        }

        // 3. Update the editable player
        editable.Name = editorResult.Player.Name;
        // These are set before the save call, so the editable passed to it already carries the new
        // values.
        editable.Gender = editorResult.Player.Gender;
        editable.SkillLevel = editorResult.Player.SkillLevel;

        // 4. Trigger Save/Roster updates
        await vm.UpdatePlayerAsync(editable, editorResult.Player);
    }
}
