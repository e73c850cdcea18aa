// Stand-in for the device side of Microsoft.Maui.Essentials (MAUI 10): Preferences, FileSystem, FilePicker, Share,
// Browser, Launcher, AppInfo, MainThread, DevicePlatform, AppTheme. Plain: Preferences (a JSON file) and FileSystem
// live in the data folder (env PRIRETIX_DATA, read on every access); app package files come from the app's output
// folder; the file picker asks the user hook; Share, Browser and Launcher print what they are handed;
// MainThread runs the action at once.
using System.Text.Json;
using MauiStandIn;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Devices;

namespace Microsoft.Maui.ApplicationModel
{
    public enum AppTheme { Unspecified, Light, Dark }

    public static class MainThread
    {
        /// <summary>
        /// Runs the action at once on the calling thread, whereas MAUI queues it to the UI thread
        /// when it is called from another thread.
        /// </summary>
        public static void BeginInvokeOnMainThread(Action action) => action();
    }

    public interface IAppInfo
    {
        string VersionString { get; }
    }

    public static class AppInfo
    {
        sealed class Info : IAppInfo
        {
            public string VersionString =>
                Controls.Application.Current?.GetType().Assembly.GetName().Version?.ToString() ?? "1.0.0.0";
        }

        public static IAppInfo Current { get; } = new Info();
    }

    public enum BrowserLaunchMode { SystemPreferred, External }

    public class BrowserLaunchOptions
    {
        public BrowserLaunchMode LaunchMode { get; set; }
    }

    public interface IBrowser
    {
        Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options);
    }

    public static class Browser
    {
        sealed class Printer : IBrowser
        {
            /// <summary>
            /// Only prints the address and launch mode and reports true; unlike MAUI, no browser
            /// opens.
            /// </summary>
            public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options)
            {
                Console.WriteLine($"[browser] {uri} ({options.LaunchMode})");
                return Task.FromResult(true);
            }
        }

        public static IBrowser Default { get; } = new Printer();
    }

    public static class BrowserExtensions
    {
        public static Task<bool> OpenAsync(this IBrowser browser, string uri) => browser.OpenAsync(new Uri(uri), new BrowserLaunchOptions());

        public static Task<bool> OpenAsync(this IBrowser browser, string uri, BrowserLaunchMode launchMode)
            => browser.OpenAsync(new Uri(uri), new BrowserLaunchOptions { LaunchMode = launchMode });
    }

    public interface ILauncher
    {
        Task<bool> OpenAsync(Uri uri);
    }

    public static class Launcher
    {
        sealed class Printer : ILauncher
        {
            /// <summary>
            /// Only prints the address and reports true; unlike MAUI, nothing is opened.
            /// </summary>
            public Task<bool> OpenAsync(Uri uri)
            {
                Console.WriteLine($"[launcher] {uri}");
                return Task.FromResult(true);
            }
        }

        public static ILauncher Default { get; } = new Printer();
    }

    public static class LauncherExtensions
    {
        public static Task<bool> OpenAsync(this ILauncher launcher, string uri) => launcher.OpenAsync(new Uri(uri));
    }
}

namespace Microsoft.Maui.ApplicationModel.Communication
{
    // Namespace anchor: one of MAUI's implicit usings; the sources call nothing in it.
    static class CommunicationNamespace { }
}

namespace Microsoft.Maui.ApplicationModel.DataTransfer
{
    public class ShareFile : Storage.FileBase
    {
        /// <summary>
        /// The content type is dropped here, whereas MAUI's ShareFile keeps it as the file's
        /// ContentType.
        /// </summary>
        public ShareFile(string fullPath, string contentType) : base(fullPath) { }
    }

    public class ShareFileRequest
    {
        public string? Title { get; set; }
        public ShareFile? File { get; set; }
    }

    public interface IShare
    {
        Task RequestAsync(ShareFileRequest request);
    }

    public static class Share
    {
        sealed class Printer : IShare
        {
            public Task RequestAsync(ShareFileRequest request)
            {
                Console.WriteLine($"[share] {request.Title}: {request.File?.FullPath}");
                return Task.CompletedTask;
            }
        }

        public static IShare Default { get; } = new Printer();
    }
}

namespace Microsoft.Maui.Devices
{
    public readonly struct DevicePlatform
    {
        readonly string _name;
        DevicePlatform(string name) => _name = name;
        public static DevicePlatform Android { get; } = new("Android");
        public static DevicePlatform iOS { get; } = new("iOS");
        public static DevicePlatform MacCatalyst { get; } = new("MacCatalyst");
        public static DevicePlatform WinUI { get; } = new("WinUI");
    }
}

namespace Microsoft.Maui.Storage
{
    public class FileBase(string fullPath)
    {
        public string FullPath { get; } = fullPath;
        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    public class FileResult(string fullPath) : FileBase(fullPath) { }

    public class FilePickerFileType
    {
        /// <summary>
        /// The per-platform types are dropped, so unlike MAUI's picker, no pick is limited to them.
        /// </summary>
        public FilePickerFileType(IDictionary<DevicePlatform, IEnumerable<string>> fileTypes) { }
    }

    public class PickOptions
    {
        public string? PickerTitle { get; set; }
        public FilePickerFileType? FileTypes { get; set; }
    }

    public interface IFilePicker
    {
        Task<FileResult?> PickAsync(PickOptions? options = null);
    }

    public static class FilePicker
    {
        sealed class Asker : IFilePicker
        {
            public async Task<FileResult?> PickAsync(PickOptions? options = null)
                => await User.ShowAsync(new Screen("file", options?.PickerTitle ?? "", null, null, null, null)) is string path
                    ? new FileResult(path) : null;
        }

        public static IFilePicker Default { get; } = new Asker();
    }

    public static class FileSystem
    {
        public static string AppDataDirectory => Directory.CreateDirectory(Path.Combine(User.DataFolder, "AppData")).FullName;
        public static string CacheDirectory => Directory.CreateDirectory(Path.Combine(User.DataFolder, "Cache")).FullName;

        public static Task<Stream> OpenAppPackageFileAsync(string filename)
            => Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));
    }

    public static class Preferences
    {
        static readonly object Gate = new();
        static string FilePath => Path.Combine(Directory.CreateDirectory(User.DataFolder).FullName, "Preferences.json");

        static Dictionary<string, string> Load()
            => File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? new() : new();

        public static string? Get(string key, string? defaultValue)
        {
            lock (Gate) return Load().TryGetValue(key, out var value) ? value : defaultValue;
        }

        public static void Set(string key, string? value)
        {
            lock (Gate)
            {
                var all = Load();
                if (value is null) all.Remove(key); else all[key] = value;
                File.WriteAllText(FilePath, JsonSerializer.Serialize(all));
            }
        }
    }
}
