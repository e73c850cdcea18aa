// The stand-in's user side (no MAUI counterpart): what a person answers on a screen (alerts, prompts, popups,
// the file picker) comes from one hook that a test or the start program sets, and every screen is printed;
// with no hook the answer is cancel. RaiseAsync does what a person's tap on an element wired to a handler does.
using System.Reflection;
using System.Runtime.ExceptionServices;
using Microsoft.Maui.Controls;

namespace MauiStandIn
{
    /// <summary>A screen shown to the user. Kind: "alert", "prompt", "popup" (View = the popup) or "file".</summary>
    public sealed record Screen(string Kind, string Title, string? Message, string? Accept, string? Cancel, object? View);

    public static class User
    {
        /// <summary>Answers each screen: alert → bool (true = accept), prompt → string?, file → full path or null;
        /// a popup's answer is ignored (the hook acts on the popup). Null: every screen answers cancel/dismiss.</summary>
        public static Func<Screen, Task<object?>>? Hook { get; set; }

        internal static string DataFolder =>
            Environment.GetEnvironmentVariable("PRIRETIX_DATA") is { Length: > 0 } folder
                ? folder
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PrireTix");

        internal static async Task<object?> ShowAsync(Screen screen)
        {
            var answer = Hook is { } hook ? await hook(screen) : null;
            var buttons = string.Join("/", new[] { screen.Accept, screen.Cancel }.Where(b => b is not null));
            var shown = screen.Kind switch
            {
                "alert" when screen.Accept is null => "(closed)",
                "alert" => answer is true ? screen.Accept : screen.Cancel,
                _ => answer is null ? "(cancel)" : $"\"{answer}\"",
            };
            Console.WriteLine($"[{screen.Kind}] {screen.Title}{(screen.Message is null ? "" : $": {screen.Message}")}{(buttons == "" ? "" : $" ({buttons})")} -> {shown}");
            return answer;
        }

        /// <summary>Does what a person's click/tap/check on the element wired to <paramref name="handler"/> does:
        /// calls root's handler method by name with sender (default: a new Label whose BindingContext is
        /// bindingContext) and args (default: an instance fitting the parameter type), under its own counting
        /// SynchronizationContext; completes when the handler and every async-void method it started have
        /// finished, and rethrows what they threw.</summary>
        public static async Task RaiseAsync(object root, string handler, object? bindingContext = null, object? sender = null, EventArgs? args = null)
        {
            const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            MethodInfo? method = null;
            for (var type = root.GetType(); method is null && type is not null; type = type.BaseType)
                method = type.GetMethods(Any).FirstOrDefault(m => m.Name == handler && m.GetParameters().Length == 2);
            if (method is null)
                throw new MissingMethodException(root.GetType().FullName, handler);

            sender ??= new Label { BindingContext = bindingContext };
            args ??= MakeArgs(method.GetParameters()[1].ParameterType);

            var context = new CountingContext();
            context.Post(_ => method.Invoke(method.IsStatic ? null : root, [sender, args]), null);
            await context.Done;
            context.Error?.Throw();
        }

        static EventArgs MakeArgs(Type type)
        {
            if (type == typeof(EventArgs)) return EventArgs.Empty;
            var ctor = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .OrderBy(c => c.GetParameters().Length).First();
            var values = ctor.GetParameters()
                .Select(p => p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray();
            return (EventArgs)ctor.Invoke(values);
        }

        // One per RaiseAsync: counts the operations (async-void methods, posted continuations) started under it,
        // runs posted callbacks one at a time, in the order posted, as MAUI's UI thread does (on the thread pool,
        // with itself current), and records what they throw.
        sealed class CountingContext : SynchronizationContext
        {
            readonly TaskCompletionSource _done = new(TaskCreationOptions.RunContinuationsAsynchronously);
            readonly object _gate = new();
            Task _last = Task.CompletedTask;
            int _count;

            public Task Done => _done.Task;
            public ExceptionDispatchInfo? Error { get; private set; }

            public override void OperationStarted() => Interlocked.Increment(ref _count);

            public override void OperationCompleted()
            {
                if (Interlocked.Decrement(ref _count) == 0) _done.TrySetResult();
            }

            public override void Post(SendOrPostCallback d, object? state)
            {
                OperationStarted();
                lock (_gate) _last = _last.ContinueWith(_ => Run(d, state), TaskScheduler.Default);
            }

            public override void Send(SendOrPostCallback d, object? state) => d(state);

            public override SynchronizationContext CreateCopy() => this;

            void Run(SendOrPostCallback d, object? state)
            {
                var previous = Current;
                SetSynchronizationContext(this);
                try { d(state); }
                catch (Exception e) { Error ??= ExceptionDispatchInfo.Capture(e is TargetInvocationException { InnerException: { } inner } ? inner : e); }
                finally
                {
                    SetSynchronizationContext(previous);
                    OperationCompleted();
                }
            }
        }
    }
}
