/*
 * Shows a progress screen. ShowCompletedAsync switches it to a finished state with the elapsed
 * time, so 3.46 seconds reads "Completed in 3.5 seconds", then returns after a one-second pause.
 */
namespace PrireTix.Views
{
    public partial class GeneratingPage : ContentPage
    {
        public GeneratingPage()
        {
            InitializeComponent();
        }

        public async Task ShowCompletedAsync(TimeSpan elapsed)
        {
            Spinner.IsVisible = false;
            StatusIcon.IsVisible = true;
            TitleLabel.Text = "Schedule ready!";
            FooterLabel.Text = $"Completed in {elapsed.TotalSeconds:F1} seconds";

            // brief pause so the user sees the completed state
            await Task.Delay(1000);
        }
    }
}
