/*
 * Hosts the games screen. The constructor binds the page to its view model, gives the courts and
 * waiting-room layouts templates built in code, and subscribes to ShowNotificationMessage. Each
 * message received is posted to the main thread and shown through ShowNotification, which reuses
 * one label for a timed fade-in and fade-out. A button handler opens DisplayTestPage and passes it
 * the same view model, so both pages read the same courts.
 */
using Plugin.Maui.Audio;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using PrireTix.Controls;
using PrireTix.Models;
using PrireTix.ViewModels;

namespace PrireTix.Views
{
    public partial class GamesPage : ContentPage
    {
        public GamesPage(GamesPageViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = viewModel;

            // Templates are set after InitializeComponent so that the named layouts already exist.
            BindableLayout.SetItemTemplate(CourtsLayout, CreateCourtTemplate());
            BindableLayout.SetItemTemplate(WaitingRoomLayout, CreateWaitingPlayerTemplate());

            // listen for notification messages
            WeakReferenceMessenger.Default.Register<ShowNotificationMessage>(
                this,
                (r, m) =>
                {
                    // The handler runs on whatever thread sent the message, so the label update is
                    // posted to the main thread. The handler returns without waiting for the
                    // animation to finish.
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await ShowNotification(m.Message);
                    });
                });
        }

        // each court item at its base size: ratio 380/110
        private static DataTemplate CreateCourtTemplate()
        {
            return new DataTemplate(() => new CourtView
            {
                WidthRequest = 380,
                HeightRequest = 110,
                Margin = new Thickness(10)
            });
        }

        private DataTemplate CreateWaitingPlayerTemplate()
        {
            return new DataTemplate(() =>
            {
                SessionPlayerLabel label = new();
                label.SetValue(SessionPlayerLabel.AlignRightProperty, false);
                // Bindings whose source is this resolve against the page, so BindingContext paths
                // read the page's view model while "." binds to the waiting player item. Both the
                // indicator and deletion follow IsRoundEditable.
                label.SetBinding(SessionPlayerLabel.ShowIndicatorProperty, new Binding("BindingContext.IsRoundEditable", source: this));
                label.SetBinding(BindingContextProperty, new Binding("."));
                label.SetBinding(SessionPlayerLabel.IsDeletionAllowedProperty, new Binding("BindingContext.IsRoundEditable", source: this));
                label.SetBinding(SessionPlayerLabel.DeleteCommandProperty, new Binding("BindingContext.DeletePlayerCommand", source: this));
                label.SetBinding(SessionPlayerLabel.DeleteCommandParameterProperty, new Binding("."));
                label.SetBinding(SessionPlayerLabel.TapCommandProperty, new Binding("BindingContext.PlayerTappedCommand", source: this));
                label.SetBinding(SessionPlayerLabel.TapCommandParameterProperty, new Binding("."));

                // Each label is wrapped in a grid that adds 2 units of horizontal and 4 units of
                // vertical spacing.
                Grid grid = new() { Margin = new Thickness(2, 4) };
                grid.Add(label);
                return grid;
            });
        }

        public record ShowNotificationMessage(string Message);
        public async Task ShowNotification(string message)
        {
            // use a single shared UI element to avoid multiple dynamic labels
            NotificationLabel.Text = message;
            NotificationLabel.IsVisible = true;

            // fade in
            await NotificationLabel.FadeToAsync(1, 250);

            // The message stays fully visible for two seconds, so one call takes about 2.5 seconds
            // in total.
            await Task.Delay(2000);

            // fade out and hide
            await NotificationLabel.FadeToAsync(0, 250);
            NotificationLabel.IsVisible = false;
        }

        private async void DisplayTest_Clicked(object sender, EventArgs e)
        {
            GamesPageViewModel viewModel = (GamesPageViewModel)BindingContext;
            // The new page receives the same view model instance that this page is bound to.
            DisplayTestPage displayTestPage = new DisplayTestPage(viewModel);
            await Navigation.PushAsync(displayTestPage);
        }
    }
}
