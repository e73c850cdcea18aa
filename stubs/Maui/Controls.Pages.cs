// Stand-in for Microsoft.Maui.Controls (MAUI 10): pages, navigation, Shell, Window and Application.
// Plain: each page has a navigation stack (pushed and modal pages); a page inside a Shell (its tab page or a page
// pushed/modal there) uses the Shell's navigation. Shell.Current is the Shell the first window shows;
// Shell.CurrentPage is the top modal page, else the top pushed page, else the current tab page.
// Alerts and prompts go to the user hook (MauiStandIn.User) and are printed.
using MauiStandIn;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;

namespace Microsoft.Maui.Controls
{
    public interface INavigation
    {
        IReadOnlyList<Page> ModalStack { get; }
        Task PushAsync(Page page);
        Task<Page?> PopAsync();
        Task PushModalAsync(Page page);
        Task<Page?> PopModalAsync();
        Task<Page?> PopModalAsync(bool animated);
    }

    sealed class StandInNavigation : INavigation
    {
        internal readonly List<Page> Pushed = new(), Modal = new();

        public StandInNavigation(Page? root) { if (root is not null) Pushed.Add(root); }

        public IReadOnlyList<Page> ModalStack => Modal;

        public Task PushAsync(Page page) { page.Nav = this; Pushed.Add(page); return Task.CompletedTask; }
        public Task<Page?> PopAsync() => Task.FromResult(Pop(Pushed));
        public Task PushModalAsync(Page page) { page.Nav = this; Modal.Add(page); return Task.CompletedTask; }
        public Task<Page?> PopModalAsync() => Task.FromResult(Pop(Modal));
        public Task<Page?> PopModalAsync(bool animated) => PopModalAsync();

        static Page? Pop(List<Page> stack)
        {
            if (stack.Count == 0) return null;
            var top = stack[^1];
            stack.RemoveAt(stack.Count - 1);
            return top;
        }
    }

    public class Page : VisualElement
    {
        internal StandInNavigation? Nav;

        public INavigation Navigation => Nav ??= new StandInNavigation(this is Shell ? null : this);

        public Task DisplayAlertAsync(string? title, string? message, string? cancel) => DisplayAlertAsync(title, message, null, cancel);

        public async Task<bool> DisplayAlertAsync(string? title, string? message, string? accept, string? cancel)
            => await User.ShowAsync(new Screen("alert", title ?? "", message, accept, cancel, null)) is true;

        /// <summary>
        /// In this stub, placeholder, maxLength, keyboard and initialValue are not passed on to the
        /// prompt. MAUI shows the placeholder and initial text, limits the length and picks the
        /// keyboard.
        /// </summary>
        public async Task<string?> DisplayPromptAsync(string title, string message, string accept = "OK", string cancel = "Cancel",
            string? placeholder = null, int maxLength = -1, Keyboard? keyboard = null, string initialValue = "")
            => await User.ShowAsync(new Screen("prompt", title, message, accept, cancel, null)) as string;

        protected virtual bool OnBackButtonPressed() => false;
    }

    public class ContentPage : Page
    {
        View? _content;
        public View? Content { get => _content; set => Adopt(ref _content, value); }
        internal override IEnumerable<BindableObject> ContextChildren => _content is null ? base.ContextChildren : base.ContextChildren.Append(_content);
    }

    public class Shell : Page
    {
        internal Page? TabPage;
        ShellItem? _item;

        public static Shell? Current => Application.Current?.Windows.FirstOrDefault()?.Page as Shell;

        // The tab bar, one section per tab page type the host declares (HostPart.ShellTabs).
        public ShellItem CurrentItem => _item ??= new ShellItem(this);

        public Page CurrentPage
        {
            get
            {
                if (TabPage is null && CurrentItem.Items.Count > 0) CurrentItem.CurrentItem = CurrentItem.Items[0]; // the first tab shows at launch
                var nav = (StandInNavigation)Navigation;
                return (nav.Modal.LastOrDefault() ?? nav.Pushed.LastOrDefault() ?? TabPage)!;
            }
        }
    }

    public class ShellItem : Element
    {
        ShellSection? _current;

        internal ShellItem(Shell shell)
        {
            Parent = shell;
            Items = new ElementList<ShellSection>(this);
            foreach (var type in HostPart.ShellTabs) Items.Add(new ShellSection { PageType = type });
        }

        public IList<ShellSection> Items { get; }

        // Setting it shows that tab, as a tap on it does.
        public ShellSection CurrentItem
        {
            get => _current!;
            set
            {
                if (ReferenceEquals(_current, value) && value.Page is not null) return;
                _current = value;
                HostPart.ShowTab((Shell)Parent!, value.Page ??= value.MakePage());
            }
        }
    }

    public class ShellSection : Element
    {
        internal Type PageType = typeof(Page);
        internal Page? Page;

        internal Page MakePage()
        {
            var services = Handler!.MauiContext!.Services;
            return (Page)(services.GetService(PageType) ?? ActivatorUtilities.CreateInstance(services, PageType));
        }
    }

    public class Window : Element
    {
        Page? _page;

        public Window(Page page) => Page = page;

        public Page? Page { get => _page; set => Adopt(ref _page, value); }
    }

    public class Application : Element, IApplication
    {
        readonly List<Window> _windows = new();

        public Application() => Current = this;

        public static Application? Current { get; set; }

        public ResourceDictionary Resources { get; set; } = new();
        public IReadOnlyList<Window> Windows => _windows;
        public AppTheme UserAppTheme { get => G(AppTheme.Unspecified); set => S(value); }
        /// <summary>
        /// With no user theme set, this gives Light, whereas MAUI reports the device's current
        /// theme.
        /// </summary>
        public AppTheme RequestedTheme => UserAppTheme == AppTheme.Unspecified ? AppTheme.Light : UserAppTheme;

        public void SendOnAppLinkRequestReceived(Uri uri) => OnAppLinkRequestReceived(uri);

        protected virtual Window CreateWindow(IActivationState? activationState)
            => throw new NotImplementedException("Either set MainPage or override CreateWindow.");

        protected virtual void OnStart() { }

        protected virtual void OnAppLinkRequestReceived(Uri uri) { }

        // The platform's part, called by MauiStandIn.HostPart.
        internal Window OpenWindow()
        {
            var window = CreateWindow(null);
            window.Parent = this;
            _windows.Add(window);
            return window;
        }

        internal void Start() => OnStart();
    }
}
