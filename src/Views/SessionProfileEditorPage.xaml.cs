/*
 * Page that replaces the default back-button navigation by running the bound view model's cancel
 * command.
 */
using PrireTix.ViewModels;
using PrireTix.Views;

namespace PrireTix.Views
{
    public partial class SessionProfileEditorPage : ContentPage
    {
        public SessionProfileEditorPage()
        {
			InitializeComponent();
        }
        protected override bool OnBackButtonPressed()
        {
			if (BindingContext is SessionProfilesPageViewModel vm)
				vm.CancelCommand.Execute(null);
            // Returning true marks the press as handled, so the default back navigation never
            // runs, even when no matching view model is bound.
            return true;
        }
	}
    
}
