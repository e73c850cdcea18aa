using CommunityToolkit.Maui.Converters;
using PrireTix.ViewModels;

namespace PrireTix.Views;

/// <summary>
/// A page to manage and select session profiles.
/// </summary>
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class SessionProfilesPage : ContentPage
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SessionProfilesPage"/> class.
    /// </summary>
    /// <param name="viewModel">The view model for this page.</param>
    public SessionProfilesPage(SessionProfilesPageViewModel viewModel)
    {
        InitializeComponent();
        // Set after InitializeComponent so the XAML-built controls exist and inherit this view
        // model as their binding source.
        BindingContext = viewModel;
    }
}
