/*
 * Shows a titled list of strings in a popup and closes with a string result. In pick mode, typing
 * filters the list and tapping an item closes with that item. In save mode, tapping an item only
 * copies it into the entry, and Save closes with the entry text. Cancel closes with no value.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls;

namespace PrireTix.Popups;

public partial class SelectionPopup : Popup<string>
{
    public SelectionPopup(List<string> items, string title, bool saveMode = false, string defaultText = "")
    {
        InitializeComponent();
        
        TitleLabel.Text = title;
        // _allItems holds the caller's list as the unfiltered source, while FilteredItems starts
        // as a copy that the filter clears and refills, so filtering never changes _allItems.
        _allItems = items;
        ItemsCollectionView.ItemsSource = FilteredItems = new(items);
        ItemsCollectionView.ItemTemplate = new DataTemplate(CreateItemView);
        IsSaveMode = saveMode;
        
        if (saveMode)
        {
            // Only save mode prefills the entry; pick mode opens with every item listed.
            FilterEntry.Text = defaultText;
        }

        ItemsCollectionView.SelectionMode = SelectionMode.Single;
    }


    private readonly List<string> _allItems;
    public static readonly BindableProperty IsSaveModeProperty = BindableProperty.Create(nameof(IsSaveMode), typeof(bool), typeof(SelectionPopup), false);
    public bool IsSaveMode
    {
        get => (bool)GetValue(IsSaveModeProperty);
        set => SetValue(IsSaveModeProperty, value);
    }

    public ObservableCollection<string> FilteredItems { get; set; } = new();

    private static object CreateItemView()
    {
        var label = new Label { FontSize = 16 };
        label.SetBinding(Label.TextProperty, new Binding("."));

        var grid = new Grid { Padding = new Thickness(0, 10) };
        grid.Children.Add(label);
        return grid;
    }

    private void OnFilterTextChanged(object sender, TextChangedEventArgs e)
    {
        if (!IsSaveMode) 
        {
             // A null new text counts as empty, and every string contains the empty string, so
             // clearing the entry lists every non-null item again; for example, the filter "ab"
             // keeps "Tab" and "ABC" but not "ba".
             var filter = e.NewTextValue ?? string.Empty;
             FilteredItems.Clear();
             foreach (var item in _allItems)
             {
                 if (item != null && item.Contains(filter, StringComparison.OrdinalIgnoreCase))
                     FilteredItems.Add(item);
             }
        }
    }

    private async void OnItemSelected(object sender, SelectionChangedEventArgs e)
    {
        if (!IsSaveMode)
        {
            if (e.CurrentSelection != null && e.CurrentSelection.Count > 0)
            {
                 // Only the first selected entry is used, and a selection that isn't a string is
                 // ignored and leaves the popup open.
                 var selectedItem = e.CurrentSelection[0] as string;
                 if (selectedItem != null)
                 {
                     await Task.Delay(50);
                     await CloseAsync(selectedItem);
                 }
            }
        }
        else
        {
            // In SaveMode, just fill the entry
            var selectedItem = ItemsCollectionView.SelectedItem as string;
            if (selectedItem != null)
            {
                FilterEntry.Text = selectedItem;
            }
        }
    }

    private async void OnCancelClicked(object sender, EventArgs e)
    {
        await Task.Delay(50);
        // Closing without a value gives the caller no string, which is how cancel differs from
        // picking an item.
        await CloseAsync();
    }

    private async void OnSaveClicked(object sender, EventArgs e)
    {
        await Task.Delay(50);
        // Return the text in entry
        await CloseAsync(FilterEntry.Text);
    }
}
