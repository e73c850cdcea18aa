/*
 * Shows a list of menu items in a popup. Tapping an item first raises MenuItemSelected, which the
 * popup uses to close itself, and then runs that item's own Action.
 */
namespace PrireTix.Controls;

using CommunityToolkit.Maui.Views;
using PrireTix.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

public partial class FlyoutMenu : ContentView
{
    public event Func<Task>? MenuItemSelected;

    public FlyoutMenu()
    {
        InitializeComponent();
    }

    public FlyoutMenu(List<MenuItemModel> items) : this()
    {
        MenuList.ItemsSource = items;
    }

    private async void MenuItemTapped(object sender, TappedEventArgs e)
    {
        // Taps on elements whose binding context is not a MenuItemModel are ignored.
        if (sender is BindableObject element && element.BindingContext is MenuItemModel item)
        {
            if (MenuItemSelected != null)
            {
                // The handler is awaited before the item's Action, so in the popup the close
                // finishes before the action starts.
                await MenuItemSelected();
            }

            if (item.Action != null)
            {
                await item.Action();
            }
        }
    }
}

public class FlyoutMenuPopup : Popup
{
    public FlyoutMenuPopup(List<MenuItemModel> items)
    {
        // Tapping outside the popup also dismisses it, without running any action.
        CanBeDismissedByTappingOutsideOfPopup = true;
        var menu = new FlyoutMenu(items);
        menu.MenuItemSelected += async () =>
        {
            await CloseAsync();
        };

        Content = menu;
    }
}
