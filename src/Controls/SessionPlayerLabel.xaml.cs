/*
 * A MAUI content view that displays one session player and exposes bindable properties for
 * alignment, tap and delete commands, scale and a status icon. When its binding context is a
 * SessionPlayer, it subscribes to that player's PropertyChanged event. On each Status change it
 * recomputes the icon and colour on the main thread. Every instance is also recorded by weak
 * reference in a static list, removed when it loses its parent and re-added when it regains one,
 * so that the static PulseAll can animate every live label together.
 */
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using PrireTix.Models;
using PrireTix.Models.Enums;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows.Input;
using Colors = Microsoft.Maui.Graphics.Colors;

namespace PrireTix.Controls;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class SessionPlayerLabel : ContentView
{
    public static readonly BindableProperty AlignRightProperty =
        BindableProperty.Create("AlignRight", typeof(bool), typeof(SessionPlayerLabel), false, BindingMode.OneWay);

    public static readonly BindableProperty ShowIndicatorProperty =
        BindableProperty.Create("ShowIndicator", typeof(bool), typeof(SessionPlayerLabel), false, BindingMode.OneWay);

    public static readonly BindableProperty TapCommandProperty =
        BindableProperty.Create("TapCommand", typeof(ICommand), typeof(SessionPlayerLabel),
            defaultBindingMode: BindingMode.OneWay);

    public static readonly BindableProperty TapCommandParameterProperty =
        BindableProperty.Create("TapCommandParameter", typeof(object), typeof(SessionPlayerLabel),
            defaultBindingMode: BindingMode.OneWay);

    public static readonly BindableProperty DeleteCommandProperty =
        BindableProperty.Create("DeleteCommand", typeof(ICommand), typeof(SessionPlayerLabel),
            defaultBindingMode: BindingMode.OneWay);

    public static readonly BindableProperty DeleteCommandParameterProperty =
        BindableProperty.Create("DeleteCommandParameter", typeof(object), typeof(SessionPlayerLabel),
            defaultBindingMode: BindingMode.OneWay);

    /// <summary>
    /// Defaults to true, unlike AlignRight and ShowIndicator, which default to false.
    /// </summary>
    public static readonly BindableProperty IsDeletionAllowedProperty =
        BindableProperty.Create("IsDeletionAllowed", typeof(bool), typeof(SessionPlayerLabel),
            true, BindingMode.OneWay);

    /// <summary>
    /// ContentHeight is a computed property, not a bindable one, so the change callback is what
    /// makes bindings to ContentHeight refresh when the scale changes.
    /// </summary>
    public static readonly BindableProperty ContentScaleProperty =
        BindableProperty.Create(nameof(ContentScale), typeof(double), typeof(SessionPlayerLabel), 1.0,
            BindingMode.OneWay, null, OnContentScaleChanged);

    public static readonly BindableProperty ShowSkillLevelProperty =
        BindableProperty.Create(nameof(ShowSkillLevel), typeof(bool), typeof(SessionPlayerLabel), true);

    public static readonly BindableProperty StatusIconProperty =
        BindableProperty.Create(nameof(StatusIcon), typeof(string), typeof(SessionPlayerLabel));

    /// <summary>
    /// UpdateStatusIcon sets this only when it shows an icon, so clearing the icon leaves the last
    /// colour in place.
    /// </summary>
    public static readonly BindableProperty StatusIconColourProperty =
        BindableProperty.Create(nameof(StatusIconColour), typeof(Color), typeof(SessionPlayerLabel), Colors.Transparent);

    /// <summary>
    /// Shared by all instances. The weak references keep this list alone from holding a label in
    /// memory, and entries whose target has been collected are pruned in OnParentSet and PulseAll.
    /// </summary>
    private static readonly List<WeakReference<SessionPlayerLabel>> _labels = new List<WeakReference<SessionPlayerLabel>>();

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

    public ICommand TapCommand
    {
        get => (ICommand)GetValue(TapCommandProperty);
        set => SetValue(TapCommandProperty, value);
    }

    public object TapCommandParameter
    {
        get => GetValue(TapCommandParameterProperty);
        set => SetValue(TapCommandParameterProperty, value);
    }

    public ICommand DeleteCommand
    {
        get => (ICommand)GetValue(DeleteCommandProperty);
        set => SetValue(DeleteCommandProperty, value);
    }

    public object DeleteCommandParameter
    {
        get => GetValue(DeleteCommandParameterProperty);
        set => SetValue(DeleteCommandParameterProperty, value);
    }

    private static void OnContentScaleChanged(BindableObject bindable, object oldValue, object newValue)
    {
        // The cast holds because the callback is registered only on this type's own property.
        var label = (SessionPlayerLabel)bindable;
        label.OnPropertyChanged(nameof(ContentHeight));
    }

    public double ContentScale
    {
        get => (double)GetValue(ContentScaleProperty);
        set => SetValue(ContentScaleProperty, value);
    }

    public bool ShowSkillLevel
    {
        get => (bool)GetValue(ShowSkillLevelProperty);
        set => SetValue(ShowSkillLevelProperty, value);
    }

    public string StatusIcon
    {
        get => (string)GetValue(StatusIconProperty);
        set => SetValue(StatusIconProperty, value);
    }

    public Color StatusIconColour
    {
        get => (Color)GetValue(StatusIconColourProperty);
        set => SetValue(StatusIconColourProperty, value);
    }

    private SessionPlayer _sessionPlayer;

    protected override void OnBindingContextChanged()
    {
        // Unsubscribe from the previous player first, otherwise the old player would keep calling
        // the handler after the context has moved on.
        if (_sessionPlayer != null)
        {
            _sessionPlayer.PropertyChanged -= SessionPlayer_PropertyChanged;
        }

        base.OnBindingContextChanged();

        // Any other context type leaves the field null, so no subscription is made.
        _sessionPlayer = BindingContext as SessionPlayer;
        if (_sessionPlayer != null)
        {
            _sessionPlayer.PropertyChanged += SessionPlayer_PropertyChanged;
        }

        // Refresh now, because the new player's current status raises no change event.
        UpdateStatusIcon();
    }

    private void SessionPlayer_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(SessionPlayer.Status))
        {
            // The handler posts the update to the main thread whichever thread raised the event,
            // since setting StatusIcon drives UI bindings.
            MainThread.BeginInvokeOnMainThread(UpdateStatusIcon);
        }
    }

    private void UpdateStatusIcon()
    {
        if (BindingContext is not SessionPlayer p)
        {
            StatusIcon = null;
            return;
        }

        // Resting next round maps to an orange snooze icon and finished maps to a red logout icon,
        // while carry on, waiting and any other status clear the icon.
        switch (p.Status)
        {
            case Status.PlayingCarryOn:
                StatusIcon = null;
                break;
            case Status.RestingNextRound:
            case Status.PlayingRestNextRound:
                StatusIcon = (string)Microsoft.Maui.Controls.Application.Current.Resources["IconSnooze"];
                StatusIconColour = Colors.Orange;
                break;
            case Status.PlayingFinished:
                StatusIcon = (string)Microsoft.Maui.Controls.Application.Current.Resources["IconLogout"];
                StatusIconColour = Colors.Red;
                break;
            case Status.Waiting:
            default:
                StatusIcon = null;
                break;
        }
    }

    /// <summary>
    /// For example, a ContentScale of 1.5 gives a height of 42.
    /// </summary>
    public double ContentHeight => 28 * ContentScale;

    public bool IsDeletionAllowed
    {
        get => (bool)GetValue(IsDeletionAllowedProperty);
        set => SetValue(IsDeletionAllowedProperty, value);
    }

    public SessionPlayerLabel()
    {
        InitializeComponent();
        
        // This placeholder icon stays until UpdateStatusIcon runs for a binding context.
        StatusIcon = (string)Microsoft.Maui.Controls.Application.Current.Resources["IconSnooze"];

        // Registration happens at construction, so a label can be pulsed before it has a parent.
        _labels.Add(new WeakReference<SessionPlayerLabel>(this));
    }

    protected override void OnParentSet()
    {
        base.OnParentSet();

        if (Parent == null)
        {
            // A single pass drops both this label's entry and any dead entries. The _sessionPlayer
            // field is kept so that re-parenting can resubscribe.
            _labels.RemoveAll(w => !w.TryGetTarget(out var l) || l == this);
            if (_sessionPlayer != null)
                _sessionPlayer.PropertyChanged -= SessionPlayer_PropertyChanged;
        }
        else if (!_labels.Any(w => w.TryGetTarget(out var l) && l == this))
        {
            // Back in the tree: registered for pulses and following its player again
            _labels.Add(new WeakReference<SessionPlayerLabel>(this));
            // This branch runs only after a detach removed the entry. Removing the handler before
            // adding it ensures the handler is attached exactly once.
            if (_sessionPlayer != null)
            {
                _sessionPlayer.PropertyChanged -= SessionPlayer_PropertyChanged;
                _sessionPlayer.PropertyChanged += SessionPlayer_PropertyChanged;
            }
            // The status may have changed while the label was detached and receiving no events.
            UpdateStatusIcon();
        }
    }

    public static async Task PulseAll()
    {
        var tasks = new List<Task>();
        // Dead entries are pruned first. TryGetTarget is still checked below because a collection
        // can happen in between.
        _labels.RemoveAll(w => !w.TryGetTarget(out _));

        foreach (var weakRef in _labels)
        {
            if (weakRef.TryGetTarget(out var label))
            {
                // Every label's Pulse is started before any is awaited, so the animations run
                // concurrently. With no live labels, WhenAll completes at once.
                tasks.Add(label.Pulse());
            }
        }

        await Task.WhenAll(tasks);
    }

    public async Task Pulse()
    {
        // The label shrinks to half size and half opacity over 100 ms, then eases back to full
        // over 300 ms, about 400 ms in all.
        await Task.WhenAll(this.ScaleToAsync(0.5, 100), this.FadeToAsync(0.5, 100));

        await Task.WhenAll(
            this.ScaleToAsync(1.0, 300, Easing.CubicOut),
            this.FadeToAsync(1.0, 300, Easing.CubicOut));
    }
} 
