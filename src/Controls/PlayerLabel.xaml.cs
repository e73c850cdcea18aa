/*
 * A MAUI content view that shows one player's name with a skill badge and a corner icon, and turns
 * raw pointer events into tap, long-press and delete gestures. Most visuals are computed getters
 * over Player, IsDimmed and ContentScale; their change callbacks raise PropertyChanged for each
 * dependent getter so bindings refresh. Icon, IconColour, IconSize and ShowIcon drive one shared
 * icon slot, which shows either the bound status icon or a temporary red delete icon. Press, move
 * and release handlers share private flags and two counters that cancel stale timers. The delete
 * icon reverts on its own after a delay or on a confirming tap.
 */
using System;
using System.Windows.Input;

namespace PrireTix.Controls;

public partial class PlayerLabel : ContentView
{
	// ------------------------------------------
	// Status icon (bottom-right corner)
	// ------------------------------------------
	public static readonly BindableProperty StatusIconProperty =
		BindableProperty.Create(
			nameof(StatusIcon),
			typeof(string),
			typeof(PlayerLabel),
			null, BindingMode.TwoWay, null,
			OnStatusIconChanged);

	/// <summary>
	/// Like StatusIcon, this is only a source for the shared icon slot: RestoreNormalIcon copies it
	/// into IconColour, so it does not reach the view directly.
	/// </summary>
	public static readonly BindableProperty StatusIconColourProperty =
		BindableProperty.Create(
			nameof(StatusIconColour),
			typeof(Color),
			typeof(PlayerLabel),
			Colors.Transparent, BindingMode.TwoWay, null,
			OnStatusIconColourChanged);

	/// <summary>
	/// While the delete icon is showing, the new colour is not applied, so the red delete icon
	/// stays in place; the revert calls RestoreNormalIcon, which reads the latest StatusIconColour
	/// then.
	/// </summary>
	private static void OnStatusIconColourChanged(BindableObject bindable, object oldValue, object newValue)
	{
		var label = (PlayerLabel)bindable;
		if (!label._isDeleteIconVisible)
			label.RestoreNormalIcon();
	}

	/// <summary>
	/// Same guard as the colour callback: a status change during a pending delete is held back and
	/// picked up when the delete icon reverts.
	/// </summary>
	private static void OnStatusIconChanged(BindableObject bindable, object oldValue, object newValue)
	{
		var label = (PlayerLabel)bindable;
		if (!label._isDeleteIconVisible)
			label.RestoreNormalIcon();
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

	// ------------------------------------------
	// Player (now the single source of truth)
	// ------------------------------------------
	public static readonly BindableProperty PlayerProperty =
		BindableProperty.Create(
			nameof(Player),
			typeof(Models.Player),
			typeof(PlayerLabel),
			null, BindingMode.TwoWay, null,
			OnPlayerChanged);

	/// <summary>
	/// The name, skill and colour properties are getters with no storage, so each is announced
	/// here. Only assigning a new Player object triggers this; nothing here listens to changes
	/// inside the same Player instance.
	/// </summary>
	private static void OnPlayerChanged(BindableObject bindable, object oldValue, object newValue)
	{
		var label = (PlayerLabel)bindable;
		label.OnPropertyChanged(nameof(PlayerName));
		label.OnPropertyChanged(nameof(SkillLevel));
		label.OnPropertyChanged(nameof(SkillColour));
		label.OnPropertyChanged(nameof(BorderColour));
		label.OnPropertyChanged(nameof(NameColour));
		label.OnPropertyChanged(nameof(ShowSkillBadge));
	}

	public Models.Player Player
	{
		get => (Models.Player)GetValue(PlayerProperty);
		set => SetValue(PlayerProperty, value);
	}

	// ------------------------------------------
	// Dimmed state
	// ------------------------------------------
	public static readonly BindableProperty IsDimmedProperty =
		BindableProperty.Create(
			nameof(IsDimmed),
			typeof(bool),
			typeof(PlayerLabel),
			false, BindingMode.TwoWay, null,
			OnIsDimmedChanged);

	/// <summary>
	/// Dimming hides the skill badge, greys the border and fades the name, so all three getters are
	/// re-announced.
	/// </summary>
	private static void OnIsDimmedChanged(BindableObject bindable, object oldValue, object newValue)
	{
		var label = (PlayerLabel)bindable;
		label.OnPropertyChanged(nameof(ShowSkillBadge));
		label.OnPropertyChanged(nameof(BorderColour));
		label.OnPropertyChanged(nameof(NameColour));
	}

	public bool IsDimmed
	{
		get => (bool)GetValue(IsDimmedProperty);
		set => SetValue(IsDimmedProperty, value);
	}

	// ------------------------------------------
	// Delete allowed
	// ------------------------------------------
	public static readonly BindableProperty IsDeletionAllowedProperty =
		BindableProperty.Create(
			nameof(IsDeletionAllowed),
			typeof(bool),
			typeof(PlayerLabel),
			true, BindingMode.TwoWay);

	/// <summary>
	/// Defaults to true. It is read only on a long press, and only when no LongPressCommand can
	/// run.
	/// </summary>
	public bool IsDeletionAllowed
	{
		get => (bool)GetValue(IsDeletionAllowedProperty);
		set => SetValue(IsDeletionAllowedProperty, value);
	}

	// ------------------------------------------
	// Tap command
	// ------------------------------------------
	public static readonly BindableProperty TapCommandProperty =
		BindableProperty.Create(
			nameof(TapCommand),
			typeof(System.Windows.Input.ICommand),
			typeof(PlayerLabel),
			null, BindingMode.TwoWay);

	public System.Windows.Input.ICommand TapCommand
	{
		get => (ICommand)GetValue(TapCommandProperty);
		set => SetValue(TapCommandProperty, value);
	}

	public static readonly BindableProperty TapCommandParameterProperty =
		BindableProperty.Create(
			nameof(TapCommandParameter),
			typeof(object),
			typeof(PlayerLabel),
			null, BindingMode.TwoWay);

	public object TapCommandParameter
	{
		get => GetValue(TapCommandParameterProperty);
		set => SetValue(TapCommandParameterProperty, value);
	}

	// ------------------------------------------
	// Delete command (bindable, no event wiring needed)
	// ------------------------------------------
	public static readonly BindableProperty DeleteCommandProperty =
		BindableProperty.Create(
			nameof(DeleteCommand),
			typeof(ICommand),
			typeof(PlayerLabel),
			null, BindingMode.TwoWay);

	public ICommand DeleteCommand
	{
		get => (ICommand)GetValue(DeleteCommandProperty);
		set => SetValue(DeleteCommandProperty, value);
	}

	public static readonly BindableProperty DeleteCommandParameterProperty =
		BindableProperty.Create(
			nameof(DeleteCommandParameter),
			typeof(object),
			typeof(PlayerLabel),
			null, BindingMode.TwoWay);

	public object DeleteCommandParameter
	{
		get => GetValue(DeleteCommandParameterProperty);
		set => SetValue(DeleteCommandParameterProperty, value);
	}

	// ------------------------------------------
	// Scale
	// ------------------------------------------
	public static readonly BindableProperty ContentScaleProperty =
		BindableProperty.Create(
			nameof(ContentScale),
			typeof(double),
			typeof(PlayerLabel),
			1.0, BindingMode.TwoWay, null,
			OnContentScaleChanged);

	/// <summary>
	/// Each size getter multiplies by ContentScale, so all nine are re-announced. IconSize is
	/// stored rather than computed, so the icon already showing keeps its old size until the next
	/// RestoreNormalIcon or delete-icon display.
	/// </summary>
	private static void OnContentScaleChanged(BindableObject bindable, object oldValue, object newValue)
	{
		var label = (PlayerLabel)bindable;
		label.OnPropertyChanged(nameof(ContentFontSize));
		label.OnPropertyChanged(nameof(ContentWidth));
		label.OnPropertyChanged(nameof(ContentHeight));
		label.OnPropertyChanged(nameof(BadgeSize));
		label.OnPropertyChanged(nameof(BadgeCornerRadius));
		label.OnPropertyChanged(nameof(BadgeFontSize));
		label.OnPropertyChanged(nameof(DeleteIconSize));
		label.OnPropertyChanged(nameof(StatusIconSize));
		label.OnPropertyChanged(nameof(ContentPadding));
	}

	public double ContentScale
	{
		get => (double)GetValue(ContentScaleProperty);
		set => SetValue(ContentScaleProperty, value);
	}

	// ------------------------------------------
	// Skill level visibility
	// ------------------------------------------
	public static readonly BindableProperty ShowSkillLevelProperty =
		BindableProperty.Create(
			nameof(ShowSkillLevel),
			typeof(bool),
			typeof(PlayerLabel),
			true, BindingMode.TwoWay, null,
			OnShowSkillLevelChanged);

	/// <summary>
	/// ShowSkillBadge depends on this flag, so it is re-announced.
	/// </summary>
	private static void OnShowSkillLevelChanged(BindableObject bindable, object oldValue, object newValue)
	{
		((PlayerLabel)bindable).OnPropertyChanged(nameof(ShowSkillBadge));
	}

	public bool ShowSkillLevel
	{
		get => (bool)GetValue(ShowSkillLevelProperty);
		set => SetValue(ShowSkillLevelProperty, value);
	}

	// ------------------------------------------
	// Long-press command
	// ------------------------------------------
	public static readonly BindableProperty LongPressCommandProperty =
	BindableProperty.Create(
		nameof(LongPressCommand),
		typeof(ICommand),
		typeof(PlayerLabel),
		null, BindingMode.TwoWay);

	public ICommand LongPressCommand
	{
		get => (ICommand)GetValue(LongPressCommandProperty);
		set => SetValue(LongPressCommandProperty, value);
	}

	public static readonly BindableProperty LongPressCommandParameterProperty =
		BindableProperty.Create(
			nameof(LongPressCommandParameter),
			typeof(object),
			typeof(PlayerLabel),
			null, BindingMode.TwoWay);

	public object LongPressCommandParameter
	{
		get => GetValue(LongPressCommandParameterProperty);
		set => SetValue(LongPressCommandParameterProperty, value);
	}

	// ------------------------------------------
	// Status command
	// ------------------------------------------
	public static readonly BindableProperty StatusCommandProperty =
		BindableProperty.Create(
			nameof(StatusCommand),
			typeof(System.Windows.Input.ICommand),
			typeof(PlayerLabel),
			null, BindingMode.TwoWay);

	public System.Windows.Input.ICommand StatusCommand
	{
		get => (ICommand)GetValue(StatusCommandProperty);
		set => SetValue(StatusCommandProperty, value);
	}

	public static readonly BindableProperty StatusCommandParameterProperty =
		BindableProperty.Create(
			nameof(StatusCommandParameter),
			typeof(object),
			typeof(PlayerLabel),
			null, BindingMode.TwoWay);

	public object StatusCommandParameter
	{
		get => GetValue(StatusCommandParameterProperty);
		set => SetValue(StatusCommandParameterProperty, value);
	}



	// ------------------------------------------
	// Icon (shared inner icon — status icon or delete icon)
	// ------------------------------------------
	public static readonly BindableProperty IconProperty =
		BindableProperty.Create(
			nameof(Icon),
			typeof(string),
			typeof(PlayerLabel),
			string.Empty, BindingMode.TwoWay);

	/// <summary>
	/// Icon, IconColour, IconSize and ShowIcon hold whatever the slot shows now. The code
	/// overwrites them from the status values or with the delete styling, so outside bindings to
	/// them can be replaced at any time.
	/// </summary>
	public static readonly BindableProperty IconColourProperty =
		BindableProperty.Create(
			nameof(IconColour),
			typeof(Color),
			typeof(PlayerLabel),
			Colors.Black, BindingMode.TwoWay);

	public static readonly BindableProperty IconSizeProperty =
		BindableProperty.Create(
			nameof(IconSize),
			typeof(double),
			typeof(PlayerLabel),
			20.0, BindingMode.TwoWay);

	public static readonly BindableProperty ShowIconProperty =
		BindableProperty.Create(
			nameof(ShowIcon),
			typeof(bool),
			typeof(PlayerLabel),
			false, BindingMode.TwoWay, null,
			OnShowIconChanged);

	/// <summary>
	/// The skill badge and the icon are exclusive (ShowSkillBadge requires !ShowIcon), so showing
	/// or hiding the icon toggles the badge.
	/// </summary>
	private static void OnShowIconChanged(BindableObject bindable, object oldValue, object newValue)
	{
		((PlayerLabel)bindable).OnPropertyChanged(nameof(ShowSkillBadge));
	}

	public string Icon
	{
		get => (string)GetValue(IconProperty);
		set => SetValue(IconProperty, value);
	}

	public Color IconColour
	{
		get => (Color)GetValue(IconColourProperty);
		set => SetValue(IconColourProperty, value);
	}

	public double IconSize
	{
		get => (double)GetValue(IconSizeProperty);
		set => SetValue(IconSizeProperty, value);
	}

	public bool ShowIcon
	{
		get => (bool)GetValue(ShowIconProperty);
		set => SetValue(ShowIconProperty, value);
	}

	public ICommand IconCommand
	{
		get => (ICommand)GetValue(IconCommandProperty);
		set => SetValue(IconCommandProperty, value);
	}

	public static readonly BindableProperty IconCommandProperty =
		BindableProperty.Create(
			nameof(IconCommand),
			typeof(ICommand),
			typeof(PlayerLabel),
			null, BindingMode.TwoWay);

	public object IconCommandParameter
	{
		get => GetValue(IconCommandParameterProperty);
		set => SetValue(IconCommandParameterProperty, value);
	}

	public static readonly BindableProperty IconCommandParameterProperty =
		BindableProperty.Create(
			nameof(IconCommandParameter),
			typeof(object),
			typeof(PlayerLabel),
			null, BindingMode.TwoWay);



	// ------------------------------------------
	// Detect skill badge visible
	// ------------------------------------------
	public bool ShowSkillBadge => !ShowIcon && !IsDimmed && ShowSkillLevel;

	// ------------------------------------------
	// Player properties (derived from Player for colours/name)
	// ------------------------------------------
	public string PlayerName => Player?.Name ?? string.Empty;

	/// <summary>
	/// Gives 0 when there is no Player.
	/// </summary>
	public int SkillLevel => Player?.SkillLevel ?? 0;

	/// <summary>
	/// The colour comes from the shared converter's static helper; without a Player it is
	/// transparent, so the border vanishes too unless the label is dimmed.
	/// </summary>
	public Color SkillColour => Player != null
		? Converters.SkillToColourConverter.GetColour(Player.SkillLevel)
		: Colors.Transparent;

	/// <summary>
	/// A dimmed label always gets a light grey border, whatever the skill colour.
	/// </summary>
	public Color BorderColour => IsDimmed ? Colors.LightGray : SkillColour;

	public Color NameColour
	{
		get
		{
			// Only Male maps to DeepSkyBlue; any other gender, and a null Player, give HotPink.
			var baseColour = Player?.Gender == Models.Enums.Gender.Male
				? Colors.DeepSkyBlue
				: Colors.HotPink;

			// Dimming keeps the hue and sets alpha to 0.55, so the name stays readable but faded.
			return IsDimmed ? baseColour.WithAlpha(0.55f) : baseColour;
		}
	}

	/// <summary>
	/// All sizes are base values times ContentScale; at scale 1.5, font 24, height 42, width 225,
	/// badge 18 with corner radius 9, badge font 12, icons 27.
	/// </summary>
	public double ContentFontSize => 16 * ContentScale;
	public double ContentHeight => 28 * ContentScale;
	public double ContentWidth => 150 * ContentScale;
	public double BadgeSize => 12 * ContentScale;
	public double BadgeCornerRadius => BadgeSize / 2;
	public double BadgeFontSize => 8 * ContentScale;
	public double DeleteIconSize => 18 * ContentScale;
	public double StatusIconSize => 18 * ContentScale;
	/// <summary>
	/// Left, top and right padding scale; the bottom is always 0.
	/// </summary>
	public Thickness ContentPadding =>
		new(4 * ContentScale, 2 * ContentScale, 4 * ContentScale, 0);

	// ------------------------------------------
	// Init
	// ------------------------------------------
	/// <summary>
	/// Long-press state
	/// </summary>
	private bool _isPressed;
	/// <summary>
	/// Set once a long press has fired, so the following release does not also count as a tap.
	/// </summary>
	private bool _longPressTriggered;
	/// <summary>
	/// Blocks OnSimpleItemTapped after a long press; cleared only at the start of the next press.
	/// </summary>
	private bool _ignoreNextTap;
	/// <summary>
	/// Generation counter for presses: each new press, release, large move or icon tap bumps it, so
	/// an older press's pending delay sees a mismatch and does nothing.
	/// </summary>
	private int _pressToken;
	/// <summary>
	/// Where the press began, compared against later moves to spot a drag.
	/// </summary>
	private Point _startPosition;
	/// <summary>
	/// True while the red delete icon occupies the slot; it blocks new presses, plain taps and
	/// status-icon updates.
	/// </summary>
	private bool _isDeleteIconVisible;
	/// <summary>
	/// Generation counter for the delete icon's auto-revert, so only the latest display's timer
	/// restores the status icon.
	/// </summary>
	private int _deleteIconToken;

	/// <summary>
	/// Hold time in milliseconds before a press counts as a long press.
	/// </summary>
	private const int LongPressDuration = 500;
	/// <summary>
	/// Maximum drift, in the coordinates of GetPosition(this), before a press is treated as a drag
	/// and cancelled.
	/// </summary>
	private const double MovementThreshold = 40;

	public PlayerLabel()
	{
		InitializeComponent();
	}

	/// <summary>
	/// Starts a press, waits LongPressDuration, then, if the same press is still held, runs the
	/// long-press command or else shows the delete icon. The method is async void, so callers do
	/// not wait for the delay.
	/// </summary>
	private async void OnPointerPressed(object sender, PointerEventArgs e)
	{
		// Reset on every press so the block from a previous long press does not carry over.
		_ignoreNextTap = false;

		// ── Swallow double-tap while delete icon is visible ───────
		// Without this, the second tap falls through to the hidden
		// simple tap layer beneath and triggers whatever page action
		// the label was originally bound to (e.g. AddPlayer).
		if (_isDeleteIconVisible)
			return;

		// ── Ignore taps that started on the icon area ──
		var iconPosition = e.GetPosition(ContentGrid);
		// Presses that begin on the icon are left to OnIconTapped, so they never start a
		// long-press timer.
		if (iconPosition.HasValue && IconArea.Bounds.Contains(iconPosition.Value))
			return;

		_isPressed = true;
		_longPressTriggered = false;
		// If no position is available, the origin is used, and move distances are measured from
		// there.
		_startPosition = e.GetPosition(this) ?? new Point(0, 0);

		// Captures this press's generation; any later bump of _pressToken invalidates it.
		var currentToken = ++_pressToken;

		await Task.Delay(LongPressDuration);

		// Either the finger lifted or moved too far (_isPressed false), or a newer press began
		// during the delay (token mismatch).
		if (!_isPressed || currentToken != _pressToken)
			return;

		// Priority 0: dedicated long-press command (e.g. toggle editing)
		if (LongPressCommand?.CanExecute(LongPressCommandParameter) == true)
		{
			// Both flags are set before Execute so the release that follows is not turned into a
			// tap.
			_longPressTriggered = true;
			_ignoreNextTap = true;
			LongPressCommand.Execute(LongPressCommandParameter);
			return;
		}

		// Priority 1: deletion
		if (!IsDeletionAllowed)
			return;

		// The delete path sets the same two flags, and also marks the delete icon visible so
		// status updates and plain taps are held off.
		_longPressTriggered = true;
		_ignoreNextTap = true;
		_isDeleteIconVisible = true;

		// A resource that is not a string gives an empty icon, yet ShowIcon is still set to true
		// below.
		Icon = Application.Current.Resources["IconDelete"] as string ?? string.Empty;
		IconColour = Colors.Red;
		// A snapshot of the current scaled size; later ContentScale changes do not resize it.
		IconSize = DeleteIconSize;
		ShowIcon = true;

		// Auto-revert after 3 seconds, unless a later long-press showed the icon again
		var deleteIconToken = ++_deleteIconToken;
		// Runs the 3000 ms wait in the background; the result is discarded, so nothing awaits it.
		_ = Task.Run(async () =>
		{
			await Task.Delay(3000);
			// The revert changes bindable, UI-bound properties, so it is marshalled back to the
			// main thread.
			MainThread.BeginInvokeOnMainThread(() =>
			{
				// A later delete display bumped the counter, so that one's own timer owns the
				// revert. Confirming a delete does not bump it, so this timer still fires and just
				// re-applies the status values.
				if (deleteIconToken != _deleteIconToken)
					return;
				_isDeleteIconVisible = false;
				RestoreNormalIcon();
			});
		});
	}

	/// <summary>
	/// Cancels a held press once the pointer drifts past MovementThreshold from where it began.
	/// </summary>
	private void OnPointerMoved(object sender, PointerEventArgs e)
	{
		if (!_isPressed)
			return;

		var currentPosition = e.GetPosition(this) ?? new Point(0, 0);

		var dx = currentPosition.X - _startPosition.X;
		var dy = currentPosition.Y - _startPosition.Y;

		// Straight-line distance: dx 30 and dy 30 give about 42.4, which is over 40 and cancels
		// the press.
		var distance = Math.Sqrt(dx * dx + dy * dy);

		if (distance > MovementThreshold)
		{
			_isPressed = false;
			// Bumping the token makes the pending long-press delay in OnPointerPressed stop at its
			// check.
			_pressToken++;
		}
	}

	/// <summary>
	/// Ends a press. A release within the hold time becomes a plain tap; a release after a long
	/// press does nothing more.
	/// </summary>
	private void OnPointerReleased(object sender, PointerEventArgs e)
	{
		if (!_isPressed)
			return;

		_isPressed = false;
		// Invalidates the pending long-press delay so it cannot fire after the finger has lifted.
		_pressToken++;

		if (!_longPressTriggered)
		{
			// Passes a fresh TappedEventArgs with a null parameter so the tap path can be shared.
			OnSimpleItemTapped(sender, new TappedEventArgs(null));
		}
	}

	/// <summary>
	/// Runs TapCommand only when no delete icon is showing and no long press has just fired; a null
	/// command or one that refuses to run is skipped.
	/// </summary>
	private void OnSimpleItemTapped(object sender, TappedEventArgs e)
	{
		if (_isDeleteIconVisible || _ignoreNextTap)
			return;

		if (TapCommand?.CanExecute(TapCommandParameter) == true)
			TapCommand.Execute(TapCommandParameter);
	}

	/// <summary>
	/// Handles tap on the inner icon area.
	/// If the delete icon is visible, this is the delete confirmation tap.
	/// </summary>
	private void OnIconTapped(object sender, TappedEventArgs e)
	{
		// Stop the hold-down timer — the finger is already on the icon,
		// so no additional HoldDown press should be needed.
		_isPressed = false;
		// Bumping the token stops any long-press delay still pending, so a hold that ends on the
		// icon does not show the delete icon again.
		_pressToken++;

		// A tap while the delete icon shows confirms deletion.
		if (_isDeleteIconVisible)
		{
			_isDeleteIconVisible = false;
			// The status icon is restored before DeleteCommand runs, so the label is back to
			// normal even if the command removes or rebinds it.
			RestoreNormalIcon();

			if (DeleteCommand?.CanExecute(DeleteCommandParameter) == true)
				DeleteCommand.Execute(DeleteCommandParameter);

			return;
		}

		// With no delete icon showing, the icon acts as the status icon and runs IconCommand.
		if (IconCommand?.CanExecute(IconCommandParameter) == true)
			IconCommand.Execute(IconCommandParameter);
	}

	/// <summary>
	/// Restores the icon from StatusIcon/StatusIconColour bindings.
	/// </summary>
	private void RestoreNormalIcon()
	{
		// Refills the shared slot from the status values; a null StatusIcon becomes empty, which
		// hides the icon and, through OnShowIconChanged, can bring the skill badge back.
		Icon = StatusIcon ?? string.Empty;
		IconColour = StatusIconColour;
		IconSize = StatusIconSize;
		ShowIcon = !string.IsNullOrEmpty(Icon);
	}
}
