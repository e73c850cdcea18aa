/*
 * Keeps the players page's male and female lists in step with the player service's master roster.
 * ReloadPlayersAsync rebuilds two full backing lists from a sorted view of the roster, and
 * ApplyFilter then copies the entries whose names match SearchText into the bound observable
 * collections. A reload runs on construction, on app-data-changed and database-reset messages,
 * after an add or an update, and when the sort mode changes, so the visible lists are rebuilt
 * rather than patched. Editing is handed off through the EditPlayerRequested event, and
 * UpdatePlayerAsync writes the result back and saves.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using PrireTix.Models;
using PrireTix.Models.Enums;
using PrireTix.Services;

namespace PrireTix.ViewModels
{
    public partial class PlayersPageViewModel : ObservableObject, IRecipient<AppDataChangedMessage>, IRecipient<DatabaseResetMessage>, IMoreMenuProvider
    {
        public IEnumerable<Player> MasterRoster => _playerService.MasterRoster;
        /// <summary>
        /// Bound collections that hold only the filtered subset; ApplyFilter clears and refills
        /// them from the backing lists.
        /// </summary>
        public ObservableCollection<EditablePlayerViewModel> MalePlayers { get; } = new();
        public ObservableCollection<EditablePlayerViewModel> FemalePlayers { get; } = new();

        /// <summary>
        /// Complete sorted lists built on each reload; filtering reads from these, so clearing the
        /// search shows every player again without a reload.
        /// </summary>
        private readonly List<EditablePlayerViewModel> _allMalePlayers = new();
        private readonly List<EditablePlayerViewModel> _allFemalePlayers = new();
        private string _searchText = string.Empty;

        private readonly IPlayerService _playerService;
        private readonly IConfigurationService _configurationService;

        public PlayersPageViewModel(IPlayerService playerService, IConfigurationService configurationService)
        {
            _playerService = playerService;
            _configurationService = configurationService;

            // Register for data changes and database resets
            WeakReferenceMessenger.Default.Register<PlayersPageViewModel, AppDataChangedMessage>(this, (r, m) => r.Receive(m));
            WeakReferenceMessenger.Default.Register<PlayersPageViewModel, DatabaseResetMessage>(this, (r, m) => r.Receive(m));

            ReloadPlayersAsync();
        }

        public string SearchText
        {
            get => _searchText;
            set
            {
                // SetProperty returns false when the value is unchanged, so setting the same text
                // again does not refilter.
                if (SetProperty(ref _searchText, value))
                    ApplyFilter();
            }
        }

        private void ApplyFilter()
        {
            ApplyFilter(_allMalePlayers, MalePlayers);
            ApplyFilter(_allFemalePlayers, FemalePlayers);
        }

        private void ApplyFilter(IEnumerable<EditablePlayerViewModel> source, ObservableCollection<EditablePlayerViewModel> target)
        {
            target.Clear();
            foreach (var p in source)
            {
                // A blank or whitespace-only search shows everyone; otherwise a player is kept
                // when the name contains the text, ignoring case, e.g. "an" matches both "Dana"
                // and "ANNA".
                if (string.IsNullOrWhiteSpace(SearchText) ||
                    p.Name.Contains(SearchText, StringComparison.OrdinalIgnoreCase))
                {
                    target.Add(p);
                }
            }
        }

        public List<MenuItemModel> GetMenuItems() =>
        [
            new MenuItemModel
            {
                Icon = "🗑",
                Text = "Delete ALL Players",
                IsDestructive = true,
                Action = async () =>
                {
                    // Returns without deleting when there is no page to show the confirmation on.
                    var page = Shell.Current?.CurrentPage;
                    if (page is null) return;
                    var confirm = await page.DisplayAlertAsync(
                        "Delete All Players",
                        "This will permanently delete all players. Continue?",
                        "Delete", "Cancel");
                    if (confirm)
                        await _playerService.DeleteAllPlayersAsync();
                }
            }
        ];

        public void Receive(AppDataChangedMessage message)
        {
            ReloadPlayersAsync();
        }

        public void Receive(DatabaseResetMessage message)
        {
            ReloadPlayersAsync();
        }

        /// <summary>
        /// Declared async void, so callers cannot await it; right after the constructor or
        /// SortPlayers returns, the lists may still hold the previous contents.
        /// </summary>
        private async void ReloadPlayersAsync()
        {
            await _playerService.EnsureDataLoadedAsync();

            // Cleared only after loading completes, and every player gets a new wrapper, so
            // wrappers created before this reload are no longer in the lists.
            _allMalePlayers.Clear();
            _allFemalePlayers.Clear();

            foreach (var player in GetSortedPlayers(_playerService.MasterRoster))
            {
                var editablePlayer = new EditablePlayerViewModel(player);

                // Any gender other than Male goes to the female list.
                if (player.Gender == Gender.Male)
                    _allMalePlayers.Add(editablePlayer);
                else
                    _allFemalePlayers.Add(editablePlayer);
            }

            ApplyFilter();
        }

        private IEnumerable<Player> GetSortedPlayers(IEnumerable<Player> players)
        {
            // Skill mode sorts by SkillLevel ascending and breaks ties by name, ignoring case. For
            // example, (Bo,3), (al,3), (Cy,1) comes out as Cy, al, Bo.
            return SortMode == PlayerSortMode.Skill
                ? players.OrderBy(p => p.SkillLevel).ThenBy(p => p.Name, StringComparer.CurrentCultureIgnoreCase)
                : players.OrderBy(p => p.Name, StringComparer.CurrentCultureIgnoreCase);
        }

        public enum PlayerSortMode
        {
            Alphabetical,
            Skill
        }

        [ObservableProperty]
        private PlayerSortMode _sortMode = PlayerSortMode.Alphabetical;

        [RelayCommand]
        private void EditPlayer(EditablePlayerViewModel? player)
        {
            if (player == null)
                return;

            // The actual editing UI is left to subscribers; with no subscriber the command has no
            // effect.
            EditPlayerRequested?.Invoke(player);
        }

        public event Action<EditablePlayerViewModel>? EditPlayerRequested;


        public async Task UpdatePlayerAsync(EditablePlayerViewModel editable, Player updatedPlayer)
        {
            // The new values go onto the existing wrapper before saving. The reload that follows
            // then rebuilds the lists, so a gender change moves the player to the other list.
            editable.Name = updatedPlayer.Name;
            editable.Gender = updatedPlayer.Gender;
            editable.SkillLevel = updatedPlayer.SkillLevel;

            await _playerService.SaveChangesAsync();

            SortPlayers();
        }

        [RelayCommand]
        private async Task DeletePlayerAsync(EditablePlayerViewModel? player)
        {
            if (player == null)
                return;

            var confirm = await Shell.Current.DisplayAlertAsync(
                "Delete Player",
                $"Are you sure you want to permanently delete {player.Name}?",
                "Yes", "Cancel");

            if (!confirm)
                return;

            // Remove from correct list
            if (player.Player.Gender == Gender.Male)
                MalePlayers.Remove(player);
            else
                FemalePlayers.Remove(player);

            // Remove from master roster
            var master = _playerService.MasterRoster
                .FirstOrDefault(p => p.Id == player.Player.Id);

            if (master != null)
            {
                await _playerService.DeletePlayerAsync(master);
            }
        }

        public bool AddPlayer(string name, Gender gender, int skill)
        {
            var player = new Player
            {
                Name = name,
                Gender = gender,
                SkillLevel = skill
            };

            // The save is started but not awaited, so the method returns true before saving
            // finishes.
            _playerService.MasterRoster.Add(player);
            _ = _playerService.SaveChangesAsync();

            var editable = new EditablePlayerViewModel(player);

            // Added for immediate display; SortPlayers then rebuilds both lists from the roster,
            // which now includes the new player.
            if (gender == Gender.Male)
                MalePlayers.Add(editable);
            else
                FemalePlayers.Add(editable);
            
            SortPlayers();
            return true;
        }

        public void SortPlayers()
        {
            ReloadPlayersAsync();
        }

        [RelayCommand]
        private void CycleSort()
        {
            // Toggles between the two modes. The generated SortMode setter then calls
            // OnSortModeChanged, which reloads the lists in the new order.
            SortMode = SortMode switch
            {
                PlayerSortMode.Alphabetical => PlayerSortMode.Skill,
                PlayerSortMode.Skill => PlayerSortMode.Alphabetical,
                _ => PlayerSortMode.Alphabetical
            };
        }

        /// <summary>
        /// Partial hook generated for the ObservableProperty and invoked after SortMode takes a new
        /// value.
        /// </summary>
        partial void OnSortModeChanged(PlayerSortMode value)
        {
            SortPlayers();
        }
    }
}
