/*
 * Turns the popup's button clicks into three parameterless events, so the page that opens it
 * decides what select-all, clear and share actually do.
 */
using CommunityToolkit.Maui.Views;

namespace PrireTix.Views
{
    /// <summary>
    /// A popup displaying quick management actions.
    /// </summary>
    public partial class MoreActionsPopup : Popup
    {
        public event Action? SelectAllRequested;
        public event Action? ClearRequested;
        public event Action? ShareRequested;

        public MoreActionsPopup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each handler uses a null-conditional invoke, so a click with no subscriber does nothing
        /// instead of throwing.
        /// </summary>
        private void OnSelectAllClicked(object? sender, EventArgs e) => SelectAllRequested?.Invoke();
        private void OnClearClicked(object? sender, EventArgs e) => ClearRequested?.Invoke();
        private void OnShareClicked(object? sender, EventArgs e) => ShareRequested?.Invoke();
    }
}
