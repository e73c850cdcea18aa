/*
 * Sets the edited player's gender directly on the bound view model when one of the two gender
 * buttons is clicked.
 */
using PrireTix.ViewModels;
using PrireTix.Models.Enums;

namespace PrireTix.Views
{
    /// <summary>
    /// A self-contained view for editing or adding a player.
    /// </summary>
    public partial class PlayerEditorView : ContentView
    {
        public PlayerEditorView()
        {
            InitializeComponent();
        }

        private void OnMaleClicked(object? sender, EventArgs e)
        {
            // A click is silently ignored if the binding context is null or is not an
            // EditablePlayerViewModel.
            if (BindingContext is EditablePlayerViewModel vm)
                vm.Gender = Gender.Male;
        }

        private void OnFemaleClicked(object? sender, EventArgs e)
        {
            if (BindingContext is EditablePlayerViewModel vm)
                vm.Gender = Gender.Female;
        }
    }
}
