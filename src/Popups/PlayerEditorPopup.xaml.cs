/*
 * Edits a copy of a player's name, gender and skill level in a popup and, on save, closes with
 * that copy plus a chosen save destination. The constructor copies the incoming player and fills
 * the controls from it. Gender and skill handlers change the copy and repaint their controls at
 * once. The save handler runs validation, which normalises the name and checks it against
 * ExistingPlayers, before closing with a result. Callers set ExistingPlayers and HasSessionProfile
 * after construction and before the user saves.
 */
namespace PrireTix.Popups;

using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using CommunityToolkit.Maui.Views;
using PrireTix.Converters;
using PrireTix.Models;
using PrireTix.Models.Enums;

public partial class PlayerEditorPopup : Popup<PlayerEditorResult>
  {
    /// <summary>
    /// Defaults to true, and its change callback only toggles SaveModeBorder. The constructor later
    /// sets that border's visibility from isNewPlayer, so the visibility is decided by whichever of
    /// the two runs last.
    /// </summary>
    public static readonly BindableProperty ShowDestinationOptionsProperty = BindableProperty.Create(
      nameof(ShowDestinationOptions),
      typeof(bool),
      typeof(PlayerEditorPopup),
      true,
      BindingMode.OneWay,
      propertyChanged: OnShowDestinationOptionsChanged);

    /// <summary>
    /// Starts true so the session option stays enabled unless a caller switches it off.
    /// </summary>
    private bool _hasSessionProfile = true;

    private readonly bool _isNewPlayer;

    /// <summary>
    /// When false, the "Active Session (Temporary)" save option is disabled.
    /// Set this before showing the popup from a Settings context.
    /// </summary>
    public bool HasSessionProfile
    {
      get => _hasSessionProfile;
      set
      {
        _hasSessionProfile = value;

        // Guards against the setter running before InitializeComponent has created the controls;
        // in that case the value is only stored.
        if (SessionRadio != null)
        {
          SessionRadio.IsEnabled = value;
          SessionProfileHint.IsVisible = !value;
        }
      }
    }



    /// <summary>
    /// Property-changed callback for ShowDestinationOptions.
    /// </summary>
    private static void OnShowDestinationOptionsChanged(BindableObject bindable, object oldValue, object newValue)
    {
      if (bindable is not PlayerEditorPopup popup)
        return;

      // Same guard as in HasSessionProfile, since the callback may fire before the template
      // controls exist.
      if (popup.SaveModeBorder is not null)
        popup.SaveModeBorder.IsVisible = (bool)newValue;
    }

    /// <summary>
    /// When true, the "Where to save" radio panel is shown (Add mode).
    /// When false, it is always hidden (Edit mode).
    /// </summary>
    public bool ShowDestinationOptions
    {
      get => (bool)GetValue(ShowDestinationOptionsProperty);
      set => SetValue(ShowDestinationOptionsProperty, value);
    }

    public Player Player { get; }

    public PlayerSaveMode SaveMode { get; private set; }

    /// <summary>
    /// All players currently in the session and master profile.
    /// Used for duplicate name validation.
    /// </summary>
    public IEnumerable<Player> ExistingPlayers { get; set; } = new List<Player>();

    public PlayerEditorPopup(Player player, bool isNewPlayer)
    {
      _isNewPlayer = isNewPlayer;

      // Edits go to this copy, so cancelling leaves the caller's Player object unchanged.
      Player = new Player
      {
        Id = player.Id,
        Name = player.Name,
        Gender = player.Gender,
        SkillLevel = player.SkillLevel
      };

      InitializeComponent();

      SaveModeBorder.IsVisible = ShowDestinationOptions;

      // Focus is queued on the dispatcher so it runs after construction finishes rather than on a
      // control that is not yet on screen.
      _ = Dispatcher.Dispatch(() =>
      {
        NameEntry.Focus();
      });

      // Pre-populate UI after controls exist
      NameEntry.Text = Player.Name;

      UpdateSkillLevel(Player.SkillLevel);
      UpdateGenderButtons();

      if (isNewPlayer)
      {
        TitleLabel.Text = "New Player";
        SaveButton.Text = "Add";
        SaveModeBorder.IsVisible = true;
        // Guest is preselected so a new player always has a destination chosen.
        GuestRadio.IsChecked = true;
      }
      else
      {
        TitleLabel.Text = "Edit Player";
        SaveButton.Text = "Save";
        SaveModeBorder.IsVisible = false;
      }
    }


    private bool Validate()
    {
      ValidationLabel.IsVisible = false;

      // Trims the name and collapses inner whitespace runs, so "  Ann   Lee " becomes "Ann Lee".
      // The normalised text is written back to the entry so the user sees what will be saved.
      Player.Name = Regex.Replace((NameEntry.Text?.Trim() ?? ""), @"\s+", " ");
      NameEntry.Text = Player.Name;

      if (Player.Name.Length == 0)
      {
        ValidationLabel.Text = "Please enter a player name.";
        ValidationLabel.IsVisible = true;
        NameEntry.Focus();
        return false;
      }

      if (Player.Name.Length < 2)
      {
        ValidationLabel.Text = "Player names must contain at least 2 characters.";
        ValidationLabel.IsVisible = true;
        NameEntry.Focus();
        return false;
      }

      // The Id check stops an edited player from matching its own record. The comparison ignores
      // case, so "ann lee" clashes with an existing "Ann Lee".
      var duplicate = ExistingPlayers.Any(p =>
          p.Id != Player.Id &&
          p.Name.Equals(Player.Name, StringComparison.OrdinalIgnoreCase));

      if (duplicate)
      {
        ValidationLabel.Text = $"A player named '{Player.Name}' already exists.";
        ValidationLabel.IsVisible = true;
        NameEntry.Focus();
        return false;
      }

      return true;
    }

    private void UpdateSkillLevel(int level)
    {
      SkillLabel.Text = level.ToString(CultureInfo.CurrentCulture);
      SkillBorder.BackgroundColor = SkillToColourConverter.GetColour(level);
    }

    private void UpdateGenderButtons()
    {
      if (Player.Gender == Gender.Male)
      {
        MaleButton.BackgroundColor = Colors.DeepSkyBlue;
        MaleButton.TextColor = Colors.White;
        FemaleButton.BackgroundColor = Color.FromArgb("#E0E0E0");
        FemaleButton.TextColor = Color.FromArgb("#555555");
      }
      else
      {
        FemaleButton.BackgroundColor = Colors.HotPink;
        FemaleButton.TextColor = Colors.White;
        MaleButton.BackgroundColor = Color.FromArgb("#E0E0E0");
        MaleButton.TextColor = Color.FromArgb("#555555");
      }
    }

    private void OnMaleClicked(object sender, EventArgs e)
    {
      Player.Gender = Gender.Male;
      UpdateGenderButtons();
    }

    private void OnFemaleClicked(object sender, EventArgs e)
    {
      Player.Gender = Gender.Female;
      UpdateGenderButtons();
    }

    private void OnDecreaseSkill(object sender, EventArgs e)
    {
      // Keeps the skill level at 0 or above.
      if (Player.SkillLevel > 0)
      {
        Player.SkillLevel--;
        UpdateSkillLevel(Player.SkillLevel);
      }
    }

    private void OnIncreaseSkill(object sender, EventArgs e)
    {
      // Keeps the skill level at 10 or below.
      if (Player.SkillLevel < 10)
      {
        Player.SkillLevel++;
        UpdateSkillLevel(Player.SkillLevel);
      }
    }

    private async void OnCancelClicked(object sender, EventArgs e) => await CloseAsync();

    private async void OnSaveClicked(object sender, EventArgs e)
    {
      if (!Validate())
        return;

      // For an existing player, SaveMode is not assigned here and keeps its current value.
      if (_isNewPlayer)
      {
        // If neither Guest nor Master is checked, the session profile is the remaining choice.
        if (GuestRadio.IsChecked)
          SaveMode = PlayerSaveMode.Guest;
        else if (MasterRadio.IsChecked)
          SaveMode = PlayerSaveMode.MasterRoster;
        else
          SaveMode = PlayerSaveMode.SessionProfile;
      }

      await CloseAsync(new PlayerEditorResult
      {
        Player = Player,
        SaveMode = SaveMode
      });
    }

    private void OnNameChanged(object sender, TextChangedEventArgs e)
    {
      // Hides any stale error as soon as the name changes, until the next save attempt validates
      // again.
      ValidationLabel.IsVisible = false;
    }
}
