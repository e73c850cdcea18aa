// Stand-in for CommunityToolkit.Maui (12+): Popup / Popup<T> with CloseAsync, IPopupResult / IPopupResult<T>,
// PopupExtensions.ShowPopupAsync on a Page (a Shell is a Page), FileSaver, UseMauiCommunityToolkit.
// Plain: a shown popup goes to the user hook (MauiStandIn.User) and is printed; ShowPopupAsync completes when the
// popup's CloseAsync runs; with no hook the popup is dismissed at once (as by a tap outside it, Result default).
// FileSaver writes the file to the folder it is given (else <data folder>/Downloads) and returns success.
using CommunityToolkit.Maui;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using MauiStandIn;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;

namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        /// <summary>
        /// This returns the builder unchanged, whereas the toolkit registers its handlers and
        /// services here.
        /// </summary>
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
    }

    public interface IPopupOptions { }
}

namespace CommunityToolkit.Maui.Core
{
    public interface IPopupResult
    {
        bool WasDismissedByTappingOutsideOfPopup { get; }
    }

    public interface IPopupResult<out T> : IPopupResult
    {
        T? Result { get; }
    }

    sealed record PopupResult(bool WasDismissedByTappingOutsideOfPopup) : IPopupResult;

    sealed record PopupResult<T>(T? Result, bool WasDismissedByTappingOutsideOfPopup) : IPopupResult<T>;
}

namespace CommunityToolkit.Maui.Views
{
    public class Popup : ContentView
    {
        internal TaskCompletionSource<IPopupResult>? Closed;

        public bool CanBeDismissedByTappingOutsideOfPopup { get => G(true); set => S(value); }

        public virtual Task CloseAsync(CancellationToken token = default) => Close(new PopupResult(false));

        internal Task Close(IPopupResult result)
        {
            Closed?.TrySetResult(result);
            return Task.CompletedTask;
        }
    }

    public class Popup<T> : Popup
    {
        public virtual Task CloseAsync(T result, CancellationToken token = default) => Close(new PopupResult<T>(result, false));
    }
}

namespace CommunityToolkit.Maui.Extensions
{
    public static class PopupExtensions
    {
        /// <summary>
        /// The options and the token are ignored in this stub: no popup options apply, and
        /// cancelling never closes the popup, whereas the toolkit honours both.
        /// </summary>
        public static Task<IPopupResult> ShowPopupAsync(this Page page, View view, IPopupOptions? options = null, CancellationToken token = default) => ShowAsync(view);

        public static async Task<IPopupResult<TResult>> ShowPopupAsync<TResult>(this Page page, View view, IPopupOptions? options = null, CancellationToken token = default)
        {
            var result = await ShowAsync(view);
            return result as IPopupResult<TResult> ?? new PopupResult<TResult>(default, result.WasDismissedByTappingOutsideOfPopup);
        }

        static async Task<IPopupResult> ShowAsync(View view)
        {
            var name = view.GetType().Name;
            var closed = new TaskCompletionSource<IPopupResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            if (view is Popup popup) popup.Closed = closed;
            Console.WriteLine($"[popup] {name}");

            IPopupResult result;
            // With no hook, the popup is dismissed even when CanBeDismissedByTappingOutsideOfPopup
            // is false, a setting the toolkit respects.
            if (User.Hook is not { } hook)
                result = new PopupResult(true);
            else
            {
                var answered = hook(new Screen("popup", name, null, null, null, view));
                if (await Task.WhenAny(answered, closed.Task) == answered && answered.IsFaulted)
                    await answered;
                result = await closed.Task;
            }

            Console.WriteLine($"[popup] {name} -> {(result.WasDismissedByTappingOutsideOfPopup ? "dismissed" : "closed")}");
            return result;
        }
    }
}

namespace CommunityToolkit.Maui.Converters
{
    // Namespace anchor: the sources import it; no toolkit converter is called from code.
    static class ConvertersNamespace { }
}

namespace CommunityToolkit.Maui.Behaviors
{
    // Namespace anchor: the toolkit's XAML namespace maps to it; no behavior is made or called from code.
    static class BehaviorsNamespace { }
}

namespace CommunityToolkit.Maui.Storage
{
    public record FileSaverResult(string? FilePath, Exception? Exception)
    {
        public bool IsSuccessful => Exception is null;
    }

    public interface IFileSaver
    {
        Task<FileSaverResult> SaveAsync(string initialPath, string fileName, Stream stream, CancellationToken cancellationToken = default);
        Task<FileSaverResult> SaveAsync(string fileName, Stream stream, CancellationToken cancellationToken = default);
    }

    public static class FileSaver
    {
        sealed class Writer : IFileSaver
        {
            public async Task<FileSaverResult> SaveAsync(string initialPath, string fileName, Stream stream, CancellationToken cancellationToken = default)
            {
                try
                {
                    var folder = string.IsNullOrEmpty(initialPath) ? Path.Combine(User.DataFolder, "Downloads") : initialPath;
                    var path = Path.Combine(Directory.CreateDirectory(folder).FullName, fileName);
                    await using (var file = File.Create(path))
                        await stream.CopyToAsync(file, cancellationToken);
                    Console.WriteLine($"[filesaver] {path}");
                    return new FileSaverResult(path, null);
                }
                catch (Exception e)
                {
                    return new FileSaverResult(null, e);
                }
            }

            public Task<FileSaverResult> SaveAsync(string fileName, Stream stream, CancellationToken cancellationToken = default)
                => SaveAsync("", fileName, stream, cancellationToken);
        }

        public static IFileSaver Default { get; } = new Writer();
    }
}
