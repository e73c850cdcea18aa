/*
 * Shows a FlyoutMenu in the top-right corner of a modal page. The page is popped without animation
 * when a menu item is selected or the background is tapped.
 */
using PrireTix.Controls;
using PrireTix.Models;

namespace PrireTix.Views
{
    public partial class FlyoutPage : ContentPage
    {
        private readonly FlyoutMenu? _menu;

        public FlyoutPage(List<MenuItemModel> items)
        {
            InitializeComponent();

            _menu = new FlyoutMenu(items)
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 44, 6, 0)
            };

            RootGrid.Add(_menu);
            // Selecting an item runs CloseAsync, which dismisses the modal page.
            _menu.MenuItemSelected += CloseAsync;
        }

        private async Task CloseAsync()
        {
            if (_menu == null) return;
            await Navigation.PopModalAsync(false);
        }

        private async void OnBackgroundTapped(object sender, TappedEventArgs e)
        {
            await CloseAsync();
        }
    }
}
