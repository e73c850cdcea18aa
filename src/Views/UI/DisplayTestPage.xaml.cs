/*
 * Lays out one CourtView per active court in a grid scaled to the page, and rebuilds the layout
 * whenever the allocated size changes by at least one unit. DisplayLayoutCalculator supplies the
 * rows, columns and a content scale, and each court is sized as the base 380 by 110 multiplied by
 * that scale.
 */
using PrireTix.Controls;
using PrireTix.Controls.Util;
using PrireTix.Models;
using PrireTix.ViewModels;

namespace PrireTix.Views
{
    public partial class DisplayTestPage : ContentPage
    {
        private double _lastWidth;
        private double _lastHeight;

        // treat one court as a fraction of the screen, not fixed pixels
        // actual size: 46"W x 13"D -> ratio 380/110
        const double BaseCourtWidth = 380.0;
        const double BaseCourtHeight = 110.0;

        public DisplayTestPage(GamesPageViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = viewModel;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // guard against redundant callbacks with the same size
            if (Math.Abs(width - _lastWidth) < 1 && Math.Abs(height - _lastHeight) < 1)
                return;

            // The stored size starts at zero, so the first real allocation always triggers a
            // build.
            _lastWidth = width;
            _lastHeight = height;

            BuildDisplay(width, height);
        }

        private void BuildDisplay(double width, double height)
        {
            GamesPageViewModel vm = (GamesPageViewModel)BindingContext;

            // count only active (non-empty) courts
            int activeCourts = vm.Courts.Count(c => c.Game != null);

            // Children and definitions are cleared first so that a rebuild does not stack onto the
            // previous grid.
            DisplayGrid.Clear();
            DisplayGrid.RowDefinitions.Clear();
            DisplayGrid.ColumnDefinitions.Clear();

            // pure layout math — no UI dependencies
            DisplayLayout layout = DisplayLayoutCalculator.Calculate(
                width, height, activeCourts, BaseCourtWidth, BaseCourtHeight);

            // Star sizing splits the space evenly among the rows and columns.
            for (int r = 0; r < layout.Rows; r++)
                DisplayGrid.RowDefinitions.Add(new RowDefinition(GridLength.Star));
            for (int c = 0; c < layout.Columns; c++)
                DisplayGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));

            for (int i = 0; i < activeCourts; i++)
            {
                // Courts are taken by position from Courts for indexes below the active count.
                // Skill level is hidden on this display.
                CourtView cv = new()
                {
                    BindingContext = vm.Courts[i],
                    WidthRequest = BaseCourtWidth * layout.ContentScale,
                    HeightRequest = BaseCourtHeight * layout.ContentScale,
                    ContentScale = layout.ContentScale,
                    ShowSkillLevel = false
                };
                // Courts fill the grid row by row. With 3 columns, index 4 goes to row 1, column
                // 1.
                Grid.SetRow(cv, i / layout.Columns);
                Grid.SetColumn(cv, i % layout.Columns);
                DisplayGrid.Add(cv);
            }
        }

        private async void Close_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
    }
}
