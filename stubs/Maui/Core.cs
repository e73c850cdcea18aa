// Stand-in for Microsoft.Maui.Core (MAUI 10): the core value types, handler/context interfaces and the
// dispatcher that PrireTix's sources use. Plain: no platform, no rendering; the dispatcher runs actions at once
// and its timer ticks for real on a System.Threading.Timer.
namespace Microsoft.Maui
{
    public interface IView { }

    public interface IActivationState { }

    public interface IApplication { }

    public interface IMauiContext
    {
        IServiceProvider Services { get; }
    }

    public interface IElementHandler
    {
        IMauiContext? MauiContext { get; }
    }

    public struct Thickness
    {
        /// <summary>
        /// All three constructors drop their sizes, whereas MAUI's Thickness keeps them as Left,
        /// Top, Right and Bottom.
        /// </summary>
        public Thickness(double uniformSize) { }
        public Thickness(double horizontalSize, double verticalSize) { }
        public Thickness(double left, double top, double right, double bottom) { }
    }

    public readonly struct GridLength
    {
        readonly GridUnitType _unit;
        GridLength(GridUnitType unit) => _unit = unit;
        public static readonly GridLength Auto = new(GridUnitType.Auto);
        public static readonly GridLength Star = new(GridUnitType.Star);
    }

    public enum GridUnitType { Absolute, Star, Auto }

    public enum TextAlignment { Start, Center, End, Justify }

    public class Easing
    {
        public static readonly Easing CubicOut = new(x => Math.Pow(x - 1.0, 3.0) + 1.0);
        /// <summary>
        /// The function is dropped, so CubicOut shapes no motion, whereas MAUI's Easing applies it
        /// through Ease.
        /// </summary>
        public Easing(Func<double, double> easingFunc) { }
    }

    public class Keyboard { }
}

namespace Microsoft.Maui.Dispatching
{
    public interface IDispatcher
    {
        bool Dispatch(Action action);
        IDispatcherTimer CreateTimer();
    }

    public interface IDispatcherTimer
    {
        TimeSpan Interval { get; set; }
        event EventHandler Tick;
        void Start();
        void Stop();
    }

    sealed class StandInDispatcher : IDispatcher
    {
        public static readonly StandInDispatcher Instance = new();
        public bool Dispatch(Action action) { action(); return true; }
        public IDispatcherTimer CreateTimer() => new StandInTimer();
    }

    sealed class StandInTimer : IDispatcherTimer
    {
        readonly object _gate = new();
        Timer? _timer;
        bool _running;
        public TimeSpan Interval { get; set; }
        public event EventHandler? Tick;

        public void Start()
        {
            _running = true;
            _timer ??= new Timer(_ => { lock (_gate) if (_running) Tick?.Invoke(this, EventArgs.Empty); });
            _timer.Change(Interval, Interval);
        }

        public void Stop()
        {
            lock (_gate) _running = false;
            _timer?.Change(Timeout.Infinite, Timeout.Infinite);
        }
    }
}
