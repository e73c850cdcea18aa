/*
 * A MAUI view for one session player row turns a tap, or a delete from its swipe menu, into a
 * command on the page's view model. Pointer press, move and release track the horizontal drag, so
 * a release runs the tap action only if the pointer stayed within 20 px; a tap gesture handler
 * runs the same action directly. Both actions climb the parent chain to the nearest ContentPage
 * and act only when its binding context is a GamesPageViewModel and this view's is a
 * SessionPlayer. Three bindable bool properties default to swipe on, AlignRight off and indicator
 * off.
 */
using CommunityToolkit.Mvvm.Input;
using PrireTix.Models;
using PrireTix.ViewModels;
using Microsoft.Maui.Controls;

namespace PrireTix.Controls;

public partial class SessionPlayerItem : ContentView
{
    // Where the touch began, to measure how far it is dragged
    private Point _startPoint;
    /// <summary>
    /// Set by a move past 20 px and cleared on each press, then read on release.
    /// </summary>
    private bool _isSwiping;

    public static readonly BindableProperty IsSwipeEnabledProperty =
        BindableProperty.Create(nameof(IsSwipeEnabled), typeof(bool), typeof(SessionPlayerItem), true);

    public static readonly BindableProperty AlignRightProperty =
        BindableProperty.Create(nameof(AlignRight), typeof(bool), typeof(SessionPlayerItem), false);

    public static readonly BindableProperty ShowIndicatorProperty =
        BindableProperty.Create(nameof(ShowIndicator), typeof(bool), typeof(SessionPlayerItem), false);

    public bool IsSwipeEnabled
    {
        get => (bool)GetValue(IsSwipeEnabledProperty);
        set => SetValue(IsSwipeEnabledProperty, value);
    }

    public bool AlignRight
    {
        get => (bool)GetValue(AlignRightProperty);
        set => SetValue(AlignRightProperty, value);
    }

    public bool ShowIndicator
    {
        get => (bool)GetValue(ShowIndicatorProperty);
        set => SetValue(ShowIndicatorProperty, value);
    }

    public SessionPlayerItem()
    {
        InitializeComponent();
    }

    // Delete from the swipe menu
    private void OnDeleteInvoked(object sender, EventArgs e)
    {
        // If either check fails, for example outside a games page, the delete does nothing.
        if (BindingContext is SessionPlayer player &&
            FindParent<ContentPage>(this)?.BindingContext is GamesPageViewModel vm)
        {
            vm.DeletePlayerCommand?.Execute(player);
        }
    }

    private void OnPointerPressed(object sender, PointerEventArgs e)
    {
        if (sender is View view && e.GetPosition(view) is Point p)
        {
            _startPoint = p;
            // Reset here so a drag from an earlier touch can't block this tap.
            _isSwiping = false;
        }
    }

    private void OnPointerMoved(object sender, PointerEventArgs e)
    {
        if (sender is View view && e.GetPosition(view) is Point p)
        {
            // Dragged further than 20 px: a swipe (opening the menu)
            if (Math.Abs(p.X - _startPoint.X) > 20)
            {
                _isSwiping = true;
            }
        }
    }

    private void OnPointerReleased(object sender, PointerEventArgs e)
    {
        // A plain press without a drag: the tap action runs
        if (!_isSwiping)
        {
            ExecuteTapAction();
        }
    }

    private void OnSimpleItemTapped(object sender, TappedEventArgs e)
    {
        ExecuteTapAction();
    }

    private void ExecuteTapAction()
    {
        if (BindingContext is SessionPlayer player &&
            FindParent<ContentPage>(this)?.BindingContext is GamesPageViewModel vm)
        {
            vm.PlayerTappedCommand?.Execute(player);
        }
    }

    /// <summary>
    /// Starts at the element's parent, so the element itself is never returned; yields null when
    /// the element is null or no ancestor is a T.
    /// </summary>
    private static T? FindParent<T>(Element? element) where T : Element
    {
        Element? parent = element?.Parent;
        while (parent != null && !(parent is T))
            parent = parent.Parent;
        return parent as T;
    }
}
