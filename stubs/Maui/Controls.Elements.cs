// Stand-in for Microsoft.Maui.Controls (MAUI 10): the bindable object model (BindableProperty, BindableObject,
// Element, VisualElement, View), name scopes, bindings, commands, templates, resources and animations.
// Plain: values and defaults are kept, change callbacks run and PropertyChanged is raised; BindingContext flows
// from parent to children that have none of their own; bindings are kept, never evaluated; animations set the
// final value and complete.
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls
{
    public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

    public delegate bool ValidateValueDelegate(BindableObject bindable, object value);
    public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);

    public sealed class BindableProperty
    {
        internal readonly string PropertyName;
        internal readonly object? Default;
        internal readonly BindingPropertyChangedDelegate? Changed;

        BindableProperty(string name, Type returnType, object? defaultValue, BindingPropertyChangedDelegate? changed)
        {
            PropertyName = name;
            Default = defaultValue ?? (returnType.IsValueType ? Activator.CreateInstance(returnType) : null);
            Changed = changed;
        }

        /// <summary>
        /// defaultBindingMode and validateValue are ignored here; in MAUI, a value that fails
        /// validateValue makes SetValue throw ArgumentException.
        /// </summary>
        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object? defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate? validateValue = null,
            BindingPropertyChangedDelegate? propertyChanged = null)
            => new(propertyName, returnType, defaultValue, propertyChanged);
    }

    public abstract class BindableObject : INotifyPropertyChanged
    {
        public static readonly BindableProperty BindingContextProperty = BindableProperty.Create(nameof(BindingContext),
            typeof(object), typeof(BindableObject), propertyChanged: (b, _, _) => b.ContextChanged());

        readonly Dictionary<BindableProperty, object?> _values = new();
        readonly Dictionary<string, object?> _plain = new();
        internal readonly Dictionary<BindableProperty, BindingBase> Bindings = new();
        object? _inherited;

        public event PropertyChangedEventHandler? PropertyChanged;
        public event EventHandler? BindingContextChanged;

        public object? BindingContext
        {
            get => _values.TryGetValue(BindingContextProperty, out var own) ? own : _inherited;
            set => SetValue(BindingContextProperty, value);
        }

        public IDispatcher Dispatcher => StandInDispatcher.Instance;

        public object? GetValue(BindableProperty property) => _values.TryGetValue(property, out var value) ? value : property.Default;

        public void SetValue(BindableProperty property, object? value)
        {
            var old = GetValue(property);
            _values[property] = value;
            if (Equals(old, value)) return;
            OnPropertyChanged(property.PropertyName);
            property.Changed?.Invoke(this, old!, value!);
        }

        public void SetBinding(BindableProperty targetProperty, BindingBase binding) => Bindings[targetProperty] = binding;

        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected virtual void OnBindingContextChanged() { }

        // Plain (non-bindable) property storage for the stand-in's own members.
        internal T G<T>(T fallback, [CallerMemberName] string name = "") => _plain.TryGetValue(name, out var v) ? (T)v! : fallback;

        internal void S<T>(T value, [CallerMemberName] string name = "")
        {
            if (_plain.TryGetValue(name, out var old) && Equals(old, value)) return;
            _plain[name] = value;
            OnPropertyChanged(name);
        }

        internal virtual IEnumerable<BindableObject> ContextChildren => [];

        internal void ContextChanged()
        {
            OnBindingContextChanged();
            BindingContextChanged?.Invoke(this, EventArgs.Empty);
            foreach (var child in ContextChildren.ToList())
                child.Inherit(BindingContext);
        }

        internal void Inherit(object? context)
        {
            if (_values.ContainsKey(BindingContextProperty) || ReferenceEquals(_inherited, context)) return;
            _inherited = context;
            OnPropertyChanged(nameof(BindingContext));
            ContextChanged();
        }
    }

    public abstract class Element : BindableObject
    {
        Element? _parent;
        IElementHandler? _handler;
        internal Internals.NameScope? RegisteredIn;

        public Element? Parent
        {
            get => _parent;
            set
            {
                if (ReferenceEquals(_parent, value)) return;
                _parent = value;
                Inherit(value?.BindingContext);
                OnParentSet();
            }
        }

        // The app's handler: its MauiContext.Services is the app's service provider once MauiAppBuilder.Build() ran.
        public IElementHandler? Handler { get => _handler ?? global::Microsoft.Maui.Hosting.MauiApp.SharedHandler; set => _handler = value; }

        protected virtual void OnParentSet() { }

        internal void Adopt<T>(ref T? field, T? value, [CallerMemberName] string name = "") where T : Element
        {
            if (ReferenceEquals(field, value)) return;
            if (field is not null) field.Parent = null;
            field = value;
            if (value is not null) value.Parent = this;
            OnPropertyChanged(name);
        }
    }

    // A child list that makes its owner the parent of each item it holds.
    sealed class ElementList<T>(Element owner) : Collection<T>
    {
        protected override void InsertItem(int index, T item) { base.InsertItem(index, item); Attach(item); }
        protected override void RemoveItem(int index) { Detach(this[index]); base.RemoveItem(index); }
        protected override void ClearItems() { foreach (var item in this.ToList()) Detach(item); base.ClearItems(); }
        void Attach(T item) { if (item is Element e) e.Parent = owner; }
        static void Detach(T item) { if (item is Element e) e.Parent = null; }
    }

    public static class NameScopeExtensions
    {
        public static T FindByName<T>(this Element element, string name)
        {
            for (Element? e = element; e is not null; e = e.Parent)
                if (Internals.NameScope.GetNameScope(e) is { } scope)
                    return (T)scope.FindByName(name);
            return default!;
        }
    }

    public class VisualElement : Element
    {
        public bool IsVisible { get => G(true); set => S(value); }
        public bool IsEnabled { get => G(true); set => S(value); }
        public double Opacity { get => G(1.0); set => S(value); }
        public double Scale { get => G(1.0); set => S(value); }
        public Color BackgroundColor { get => G<Color>(null!); set => S(value); }
        public double WidthRequest { get => G(-1.0); set => S(value); }
        public double HeightRequest { get => G(-1.0); set => S(value); }
        /// <summary>
        /// Fixed at -1 and OnSizeAllocated is never called, so SizeChanged never fires; MAUI
        /// reports -1 only before layout and then the laid-out size.
        /// </summary>
        public double Width => -1;
        public double Height => -1;
        public Rect Bounds => new(0, 0, Width, Height);

        public event EventHandler? SizeChanged;

        /// <summary>
        /// Always true here, while MAUI returns false when the element cannot take focus.
        /// </summary>
        public bool Focus() => true;

        protected virtual void OnSizeAllocated(double width, double height) => SizeChanged?.Invoke(this, EventArgs.Empty);
    }

    public class View : VisualElement, IView
    {
        public View() => GestureRecognizers = new ElementList<IGestureRecognizer>(this);

        public Thickness Margin { get => G(default(Thickness)); set => S(value); }
        public LayoutOptions HorizontalOptions { get => G(LayoutOptions.Fill); set => S(value); }
        public LayoutOptions VerticalOptions { get => G(LayoutOptions.Fill); set => S(value); }
        public IList<IGestureRecognizer> GestureRecognizers { get; }

        internal override IEnumerable<BindableObject> ContextChildren => GestureRecognizers.OfType<BindableObject>();
    }

    public readonly struct LayoutOptions
    {
        /// <summary>
        /// All four are the same default value here, unlike MAUI, where Start, Center, End and Fill
        /// differ.
        /// </summary>
        public static readonly LayoutOptions Start, Center, End, Fill;
    }

    public static class ViewExtensions
    {
        public static Task<bool> FadeToAsync(this VisualElement view, double opacity, uint length = 250, Easing? easing = null)
        {
            view.Opacity = opacity;
            return Task.FromResult(false);
        }

        public static Task<bool> ScaleToAsync(this VisualElement view, double scale, uint length = 250, Easing? easing = null)
        {
            view.Scale = scale;
            return Task.FromResult(false);
        }
    }

    public interface IValueConverter
    {
        object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture);
        object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture);
    }

    public abstract class BindingBase { }

    public sealed class Binding : BindingBase
    {
        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter? converter = null,
            object? converterParameter = null, string? stringFormat = null, object? source = null) { }
    }

    public class Command : ICommand
    {
        readonly Action<object?> _execute;
        public Command(Action<object> execute) => _execute = o => execute(o!);
        public event EventHandler? CanExecuteChanged { add { } remove { } }
        public bool CanExecute(object? parameter) => true;
        public void Execute(object? parameter) => _execute(parameter);
    }

    public sealed class Command<T> : Command
    {
        /// <summary>
        /// A parameter of the wrong type throws InvalidCastException here, while MAUI's
        /// Command&lt;T&gt; reports CanExecute false and skips execution for such a parameter.
        /// </summary>
        public Command(Action<T> execute) : base(o => execute((T)o)) { }
    }

    public class DataTemplate
    {
        readonly Func<object> _loadTemplate;
        public DataTemplate(Func<object> loadTemplate) => _loadTemplate = loadTemplate;
        public object CreateContent() => _loadTemplate();
    }

    public static class BindableLayout
    {
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create("ItemTemplate", typeof(DataTemplate), typeof(BindableLayout));
        public static void SetItemTemplate(BindableObject b, DataTemplate value) => b.SetValue(ItemTemplateProperty, value);
    }

    public class ResourceDictionary : IEnumerable<KeyValuePair<string, object>>
    {
        readonly Dictionary<string, object> _own = new();

        public ICollection<ResourceDictionary> MergedDictionaries { get; } = new List<ResourceDictionary>();

        public object this[string index]
        {
            get => TryGetValue(index, out var value) ? value : throw new KeyNotFoundException($"The resource '{index}' is not present in the dictionary.");
            set => _own[index] = value;
        }

        public void Add(string key, object value) => _own.Add(key, value);

        public bool TryGetValue(string key, out object value)
        {
            if (_own.TryGetValue(key, out value!)) return true;
            foreach (var merged in MergedDictionaries.Reverse())
                if (merged.TryGetValue(key, out value)) return true;
            return false;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _own.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Microsoft.Maui.Controls.Internals
{
    public interface INameScope
    {
        object FindByName(string name);
        void RegisterName(string name, object scopedElement);
    }

    public class NameScope : INameScope
    {
        static readonly BindableProperty NameScopeProperty = BindableProperty.Create("NameScope", typeof(INameScope), typeof(NameScope));
        readonly Dictionary<string, object> _names = new();

        internal IEnumerable<object> Registered => _names.Values;

        public object FindByName(string name) => _names.TryGetValue(name, out var found) ? found : null!;

        public void RegisterName(string name, object scopedElement)
        {
            _names.Add(name, scopedElement);
            if (scopedElement is Element element) element.RegisteredIn = this;
        }

        public static INameScope? GetNameScope(BindableObject bindable) => (INameScope?)bindable.GetValue(NameScopeProperty);
        public static void SetNameScope(BindableObject bindable, INameScope value) => bindable.SetValue(NameScopeProperty, value);
    }
}

namespace Microsoft.Maui.Controls.Xaml
{
    [Flags]
    public enum XamlCompilationOptions { Skip = 1 << 0, Compile = 1 << 1 }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class, Inherited = false)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) { }
    }
}

namespace Microsoft.Maui.Controls.Shapes
{
    // Namespace anchor: the sources import it; the shapes themselves are only drawn (renderer's part).
    static class ShapesNamespace { }
}
