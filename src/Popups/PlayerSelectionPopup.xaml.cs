/*
 * Shows players in a two-column popup, males on the left and females on the right, each column
 * sorted by name and narrowed by a case-insensitive name search. Typing in the search box sets
 * SearchText, which rebuilds FilteredRows. Replacing AllPlayers does not rebuild them, so Refresh
 * must follow it. Picking a player through the generated SelectPlayer command stores it and passes
 * it to PlayerSelectedAction.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.Input;
using PrireTix.Models;
using PrireTix.Models.Enums;

namespace PrireTix.Popups;

public partial class PlayerSelectionPopup : Popup
{
	private ObservableCollection<Player> _allPlayers;

	public ObservableCollection<PlayerSelectionRow> FilteredRows { get; } = new();

	public Action<Player>? PlayerSelectedAction { get; set; }

	public Player? SelectedPlayer { get; set; }

	private string _searchText = string.Empty;

	public PlayerSelectionPopup(List<Player> players)
	{
		InitializeComponent();

		_allPlayers = new ObservableCollection<Player>(players);
		BindingContext = this;

		ApplyFilter();
	}

	public ObservableCollection<Player> AllPlayers { 
		get { 
			return _allPlayers;
		}
		set { 
			_allPlayers = value; 
			OnPropertyChanged();
		}
	}
	
	public string SearchText
	{
		get => _searchText;
		set
		{
			_searchText = value;
			OnPropertyChanged();

			ApplyFilter();
		}
	}

	private void ApplyFilter()
	{
		// Blank or whitespace-only text shows everyone; otherwise a name must contain the text
		// anywhere.
		var filtered = string.IsNullOrWhiteSpace(SearchText)
			? AllPlayers
			: AllPlayers.Where(p => p.Name.Contains(SearchText, StringComparison.OrdinalIgnoreCase));

		var males = filtered.Where(p => p.Gender == Gender.Male).OrderBy(p => p.Name).ToList();
		// Players with any other gender value appear in neither column.
		var females = filtered.Where(p => p.Gender == Gender.Female).OrderBy(p => p.Name).ToList();


		var rows = new ObservableCollection<PlayerSelectionRow>();
		// Example: 3 males and 1 female give 3 rows, with RightPlayer null in the last two.
		var maxCount = Math.Max(males.Count, females.Count);

		for (var i = 0; i < maxCount; i++)
		{
			rows.Add(new PlayerSelectionRow
			{
				LeftPlayer = i < males.Count ? males[i] : null,
				RightPlayer = i < females.Count ? females[i] : null
			});
		}
			
		FilteredRows.Clear();

		foreach (var row in rows)
			FilteredRows.Add(row);
	}

	public void Refresh()
	{
		ApplyFilter();
	}

	private async void OnCloseClicked(object sender, EventArgs e) =>
		await CloseAsync();

	void OnSearchTextChanged(object sender, TextChangedEventArgs e)
	{
		SearchText = e.NewTextValue;
		ApplyFilter();
	}

	[RelayCommand]
	void SelectPlayer(Player player)
	{
		if (player == null)
			return;

		SelectedPlayer = player;
		PlayerSelectedAction?.Invoke(player);
	}
}
