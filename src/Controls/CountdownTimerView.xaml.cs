/*
 * Runs a game countdown: a one-second dispatcher timer lowers RemainingTime, and its setter
 * rewrites the label and raises change notification. One control button switches between
 * StartTimer and StopTimer based on _isRunning, changing its icon and colour. When time runs out,
 * the timer stops, the full duration is loaded again, and a looping alarm plays until the next
 * StopTimer call disposes of it. Changing GameDurationMinutes or ResetTrigger through a binding
 * reloads the full duration, and ResetTrigger also stops the timer and the alarm.
 */
using System.ComponentModel;
using System.Globalization;
using Microsoft.Maui.Graphics;
using Plugin.Maui.Audio;


namespace PrireTix.Controls;


public partial class CountdownTimerView : ContentView, INotifyPropertyChanged
{
    public static readonly BindableProperty ResetTriggerProperty = BindableProperty.Create(nameof(ResetTrigger),
        typeof(int),
        typeof(CountdownTimerView),
        0,
        propertyChanged: OnResetTriggerChanged);

    /// <summary>
    /// Any change to the bound integer works as a reset request, and the value itself is ignored.
    /// Setting the same value again does not raise this callback, so callers must supply a
    /// different number each time.
    /// </summary>
    private static void OnResetTriggerChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var counter = (CountdownTimerView)bindable;

        counter.StopTimer();
        counter.RemainingTime = TimeSpan.FromMinutes(counter.GameDurationMinutes);
    }

    public int ResetTrigger
    {
        get => (int)GetValue(ResetTriggerProperty);
        set => SetValue(ResetTriggerProperty, value);
    }

    public static readonly BindableProperty GameDurationMinutesProperty = BindableProperty.Create(nameof(GameDurationMinutes),
        typeof(int),
        typeof(CountdownTimerView),
        1,
        propertyChanged: OnDurationChanged);

    public int GameDurationMinutes
    {
        get => (int)GetValue(GameDurationMinutesProperty);
        set => SetValue(GameDurationMinutesProperty, value);
    }

    private TimeSpan _remainingTime;
    public TimeSpan RemainingTime
    {
        get => _remainingTime;
        set
        {
            _remainingTime = value;
            // Example: a remaining time of 90 seconds is shown as 01:30.
            TimerLabel.Text = value.ToString(@"mm\:ss", CultureInfo.InvariantCulture);
            OnPropertyChanged();
        }
    }
    private readonly IDispatcherTimer _timer;
    private bool _isRunning ;
    IAudioPlayer? _currentAlarmPlayer = null;

    public CountdownTimerView()
	{
        InitializeComponent();
        // A dispatcher timer ticks on the UI thread, so OnTimerTick can update the label directly.
        _timer = Dispatcher.CreateTimer();
        _timer.Interval = TimeSpan.FromSeconds(1);
        _timer.Tick += OnTimerTick;
        ResetControl();

    }

    private void OnControlButtonClicked(object sender, EventArgs e)
    {
        if (!_isRunning)
        {
            StartTimer();
        }
        else
        {
            StopTimer();
        }
    }

    /// <summary>
    /// This replaces RemainingTime even while the timer runs, so the countdown continues from the
    /// new full duration.
    /// </summary>
    private static void OnDurationChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var counter = (CountdownTimerView)bindable;
        counter.RemainingTime = TimeSpan.FromMinutes((int)newValue);
    }

    private void StartTimer()
    {
        _isRunning = true;
        ControlLabel.Text = "\u25a0";// Stop icon
        ControlButton.BackgroundColor = Colors.Red;
        _timer.Start();
    }

    private void StopTimer()
    {
        _isRunning = false;
        ControlLabel.Text = "\u25b6"; // Play icon
        ControlButton.BackgroundColor = Colors.Green;
        _timer.Stop();

        // Stop and dispose audio if playing
        _currentAlarmPlayer?.Stop();
        _currentAlarmPlayer?.Dispose();
        _currentAlarmPlayer = null;
    }

    void OnControlTapped(object sender, EventArgs e)
    {
        OnControlButtonClicked(sender, e);
    }

    private async void OnTimerTick(object? sender, EventArgs e)
    {
        RemainingTime = RemainingTime.Subtract(TimeSpan.FromSeconds(1));

        // Ticking stops and the full duration is reloaded before the sound file is awaited.
        // _isRunning stays true and the button stays red, so the next tap goes to StopTimer, which
        // also stops the alarm.
        if (RemainingTime <= TimeSpan.Zero)
        {
            _timer.Stop();
            RemainingTime = TimeSpan.FromMinutes(GameDurationMinutes);

            var audioManager = AudioManager.Current;
            _currentAlarmPlayer = audioManager.CreatePlayer(await FileSystem.OpenAppPackageFileAsync("GameOver.wav"));
            _currentAlarmPlayer.Loop = true; // Continuous loop until stopped
            _currentAlarmPlayer.Play();
        }
    }

    /// <summary>
    /// Puts the button into its idle play state, but unlike StopTimer it does not touch the alarm
    /// player.
    /// </summary>
    private void ResetControl()
    {
        _isRunning = false;
        ControlLabel.Text = "\u25b6"; // Play icon
        ControlButton.BackgroundColor = Colors.Green;
        _timer.Stop();
    }
}
