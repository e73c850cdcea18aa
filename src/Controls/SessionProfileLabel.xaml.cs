/*
 * A list-row label that turns pointer gestures into bound commands. A short press runs TapCommand,
 * or AttendanceCommand when the press is released near the right edge. A long press reveals a
 * delete icon, and releasing over that icon runs DeleteCommand. OnPointerPressed starts a
 * long-press timer, OnPointerMoved cancels it on drag, and OnPointerReleased decides which command
 * to run. All three share the press flags and the token counters.
 */
using System.Windows.Input;

namespace PrireTix.Controls;

public partial class SessionProfileLabel : ContentView
{
	/// <summary>
	/// Set on press and cleared on release or drag; move and release do nothing while it is false.
	/// </summary>
	private bool _isPressed;
	private bool _longPressTriggered;
	/// <summary>
	/// Bumped on every press, drag-cancel and short release, so a long-press delay that is still
	/// waiting sees a changed value and gives up.
	/// </summary>
	private int _pressToken;
	/// <summary>
	/// Each HideDeleteIconLater call bumps this, so only the most recent timer hides the icon.
	/// </summary>
	private int _deleteIconToken;

	private Point _startPosition;

	private const double MovementThreshold = 40;
	/// <summary>
	/// Both zones are measured leftward from the right edge, e.g. Width 200 gives delete at X ≥ 160
	/// and attendance at X ≥ 120.
	/// </summary>
	private const double AttendanceZoneWidth = 40;
	private const double DeleteZoneWidth = 40;
	private const int LongPressDelay = 500;
	private const int DeleteIconTimeout = 3000;

	public static readonly BindableProperty IsDeletionAllowedProperty =
		BindableProperty.Create(nameof(IsDeletionAllowed), typeof(bool), typeof(SessionProfileLabel), true);

	public static readonly BindableProperty DeleteCommandProperty =
		BindableProperty.Create(nameof(DeleteCommand), typeof(ICommand), typeof(SessionProfileLabel));

	public static readonly BindableProperty DeleteCommandParameterProperty =
		BindableProperty.Create(nameof(DeleteCommandParameter), typeof(object), typeof(SessionProfileLabel));

	public static readonly BindableProperty TapCommandProperty =
		BindableProperty.Create(nameof(TapCommand), typeof(ICommand), typeof(SessionProfileLabel));

	public static readonly BindableProperty TapCommandParameterProperty =
		BindableProperty.Create(nameof(TapCommandParameter), typeof(object), typeof(SessionProfileLabel));

	public static readonly BindableProperty AttendanceCommandProperty =
		BindableProperty.Create(nameof(AttendanceCommand), typeof(ICommand), typeof(SessionProfileLabel));

	public static readonly BindableProperty AttendanceCommandParameterProperty =
	BindableProperty.Create(nameof(AttendanceCommandParameter), typeof(object), typeof(SessionProfileLabel));

	public static readonly BindableProperty ShowDeleteIconProperty =
		BindableProperty.Create(nameof(ShowDeleteIcon), typeof(bool), typeof(SessionProfileLabel), false, propertyChanged: OnShowDeleteIconChanged);

	public static readonly BindableProperty ShowAttendanceIconProperty =
		BindableProperty.Create(nameof(ShowAttendanceIcon), typeof(bool), typeof(SessionProfileLabel), true, propertyChanged: OnShowAttendanceIconChanged);
	
	//props
	public bool IsDeletionAllowed
	{
		get => (bool)GetValue(IsDeletionAllowedProperty);
		set => SetValue(IsDeletionAllowedProperty, value);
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

	public ICommand AttendanceCommand
	{
		get => (ICommand)GetValue(AttendanceCommandProperty);
		set => SetValue(AttendanceCommandProperty, value);
	}

	public object AttendanceCommandParameter
	{
		get => GetValue(AttendanceCommandParameterProperty);
		set => SetValue(AttendanceCommandParameterProperty, value);
	}

	public bool ShowDeleteIcon
	{
		get => (bool)GetValue(ShowDeleteIconProperty);
		set => SetValue(ShowDeleteIconProperty, value);
	}

	public bool ShowAttendanceIcon
	{
		get => (bool)GetValue(ShowAttendanceIconProperty);
		set => SetValue(ShowAttendanceIconProperty, value);
	}

	//ctor
	public SessionProfileLabel()
	{
		InitializeComponent();
	}

	//Methods
	private static void OnShowDeleteIconChanged(BindableObject bindable, object oldValue, object newValue)
	{
		((SessionProfileLabel)bindable).OnPropertyChanged(nameof(ShowAttendance));
	}

	private static void OnShowAttendanceIconChanged(BindableObject bindable, object oldValue, object newValue)
	{
		((SessionProfileLabel)bindable).OnPropertyChanged(nameof(ShowAttendance));
	}

	/// <summary>
	/// Both icon-change callbacks raise change notification for this property, so bindings see it
	/// recomputed.
	/// </summary>
	public bool ShowAttendance => ShowAttendanceIcon && !ShowDeleteIcon;

	private async void OnPointerPressed(object sender, PointerEventArgs e)
	{
		_isPressed = true;
		_longPressTriggered = false;
		// A missing position falls back to (0,0).
		_startPosition = e.GetPosition(this) ?? new Point();
		// While the icon is already shown, no long-press timer starts, but the release is still
		// handled as a tap.
		if (ShowDeleteIcon)
			return;

		int currentToken = ++_pressToken;
		await Task.Delay(LongPressDelay);
		// The long press fires only if the finger is still down, no newer press or cancel
		// happened, and deletion is allowed.
		if (!_isPressed || currentToken != _pressToken || !IsDeletionAllowed)
			return;

		_longPressTriggered = true;
		ShowDeleteIcon = true;
		// Not awaited, so the icon auto-hides after DeleteIconTimeout unless a later call
		// supersedes it.
		HideDeleteIconLater();
	}

	private async Task HideDeleteIconLater()
	{
		int token = ++_deleteIconToken;
		await Task.Delay(DeleteIconTimeout);
		if (token == _deleteIconToken)
			MainThread.BeginInvokeOnMainThread(() => ShowDeleteIcon = false);
	}

	private void OnPointerMoved(object sender, PointerEventArgs e)
	{
		if (!_isPressed)
			return;

		var current = e.GetPosition(this) ?? new Point();
		double dx = current.X - _startPosition.X;
		double dy = current.Y - _startPosition.Y;

		// Straight-line drift, e.g. dx 30 and dy 30 gives about 42.4, which exceeds 40 and cancels
		// both the long press and the tap.
		if (Math.Sqrt(dx * dx + dy * dy) > MovementThreshold)
		{
			_isPressed = false;
			_pressToken++;
		}
	}

	private void OnPointerReleased(object sender, PointerEventArgs e)
	{
		if (!_isPressed)
			return;

		_isPressed = false;
		// The release that ends a long press must not also count as a tap.
		if (_longPressTriggered)
			return;

		// Stops any pending long-press delay from firing after this short press.
		_pressToken++;
		var releasePos = e.GetPosition(this) ?? new Point();

		double rightZoneStart = Width - DeleteZoneWidth;
		double attendanceZoneStart = rightZoneStart - AttendanceZoneWidth;

		// The delete zone is checked first, and the icon is hidden whether or not the command can
		// execute.
		if (ShowDeleteIcon && releasePos.X >= rightZoneStart)
		{
			ShowDeleteIcon = false;
			if (DeleteCommand?.CanExecute(DeleteCommandParameter) == true)
				DeleteCommand.Execute(DeleteCommandParameter);
			return;
		}

		// ShowAttendance is false while the delete icon shows, so the attendance zone X ≥ Width −
		// 80 applies only when the delete icon is hidden.
		if (ShowAttendance && releasePos.X >= attendanceZoneStart)
		{
			if (AttendanceCommand?.CanExecute(AttendanceCommandParameter) == true)
				AttendanceCommand.Execute(AttendanceCommandParameter);
			return;
		}

		// Any release outside the active zones falls through to the tap command.
		if (TapCommand?.CanExecute(TapCommandParameter) == true)
			TapCommand.Execute(TapCommandParameter);
	}
}
