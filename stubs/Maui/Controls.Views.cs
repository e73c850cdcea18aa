// Stand-in for Microsoft.Maui.Controls (MAUI 10): the views, layouts and gesture recognizers PrireTix creates or
// names in XAML, with their events. Plain: no layout or rendering. Real behaviours kept: setting Entry.Text raises
// TextChanged; setting CheckBox/RadioButton IsChecked raises CheckedChanged (a checked RadioButton unchecks the
// others of its name scope: each XAML file here holds one group); setting CollectionView.SelectedItem raises
// SelectionChanged.
using System.Collections;
using Microsoft.Maui.Graphics;

#pragma warning disable CS0067 // events a person raises (taps, pointers, swipes) are not raised by the stand-in itself

namespace Microsoft.Maui.Controls
{
    public enum FontAttributes { None = 0, Bold = 1 << 0, Italic = 1 << 1 }

    public enum SelectionMode { None, Single, Multiple }

    public class ContentView : View
    {
        View? _content;
        public View? Content { get => _content; set => Adopt(ref _content, value); }
        internal override IEnumerable<BindableObject> ContextChildren => _content is null ? base.ContextChildren : base.ContextChildren.Append(_content);
    }

    public class Border : View
    {
        View? _content;
        public View? Content { get => _content; set => Adopt(ref _content, value); }
        public Thickness Padding { get => G(default(Thickness)); set => S(value); }
        internal override IEnumerable<BindableObject> ContextChildren => _content is null ? base.ContextChildren : base.ContextChildren.Append(_content);
    }

    public class SwipeView : ContentView { }

    public abstract class Layout : View
    {
        protected Layout() => Children = new ElementList<IView>(this);
        public IList<IView> Children { get; }
        public Thickness Padding { get => G(default(Thickness)); set => S(value); }
        public void Add(IView child) => Children.Add(child);
        public void Clear() => Children.Clear();
        internal override IEnumerable<BindableObject> ContextChildren => base.ContextChildren.Concat(Children.OfType<BindableObject>());
    }

    public class Grid : Layout
    {
        public static readonly BindableProperty RowProperty = BindableProperty.Create("Row", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty ColumnProperty = BindableProperty.Create("Column", typeof(int), typeof(Grid), 0);

        public RowDefinitionCollection RowDefinitions { get; set; } = new();
        public ColumnDefinitionCollection ColumnDefinitions { get; set; } = new();

        public static void SetRow(BindableObject bindable, int value) => bindable.SetValue(RowProperty, value);
        public static void SetColumn(BindableObject bindable, int value) => bindable.SetValue(ColumnProperty, value);
    }

    public sealed class RowDefinition
    {
        /// <summary>
        /// The height is dropped in this stub, whereas MAUI's RowDefinition keeps it in Height.
        /// </summary>
        public RowDefinition(GridLength height) { }
    }

    public sealed class ColumnDefinition
    {
        /// <summary>
        /// As with RowDefinition, the width is dropped here, whereas MAUI keeps it in Width.
        /// </summary>
        public ColumnDefinition(GridLength width) { }
    }

    public sealed class RowDefinitionCollection : System.Collections.ObjectModel.Collection<RowDefinition> { }
    public sealed class ColumnDefinitionCollection : System.Collections.ObjectModel.Collection<ColumnDefinition> { }

    public abstract class StackBase : Layout
    {
        public double Spacing { get => G(0.0); set => S(value); }
    }

    public class VerticalStackLayout : StackBase { }
    public class FlexLayout : Layout { }

    public class Label : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Label));
        public string? Text { get => (string?)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public double FontSize { get => G(14.0); set => S(value); }
        public string? FontFamily { get => G<string?>(null); set => S(value); }
        public FontAttributes FontAttributes { get => G(FontAttributes.None); set => S(value); }
        public Color TextColor { get => G<Color>(null!); set => S(value); }
        public TextAlignment HorizontalTextAlignment { get => G(TextAlignment.Start); set => S(value); }
    }

    public class Button : View
    {
        public string? Text { get => G<string?>(null); set => S(value); }
        public Color TextColor { get => G<Color>(null!); set => S(value); }
        public event EventHandler? Clicked;
    }

    public class TextChangedEventArgs(string? oldTextValue, string? newTextValue) : EventArgs
    {
        public string? OldTextValue { get; } = oldTextValue;
        public string? NewTextValue { get; } = newTextValue;
    }

    public class Entry : View
    {
        public string? Text
        {
            get => G<string?>(null);
            set
            {
                var old = Text;
                if (old == value) return;
                S(value);
                TextChanged?.Invoke(this, new TextChangedEventArgs(old, value));
            }
        }

        public event EventHandler<TextChangedEventArgs>? TextChanged;
    }


    public class CheckedChangedEventArgs(bool value) : EventArgs
    {
        public bool Value { get; } = value;
    }

    public class CheckBox : View
    {
        public bool IsChecked
        {
            get => G(false);
            set { if (IsChecked == value) return; S(value); CheckedChanged?.Invoke(this, new CheckedChangedEventArgs(value)); }
        }

        public event EventHandler<CheckedChangedEventArgs>? CheckedChanged;
    }

    public class RadioButton : View
    {
        public object? Content { get => G<object?>(null); set => S(value); }

        public bool IsChecked
        {
            get => G(false);
            set
            {
                if (IsChecked == value) return;
                S(value);
                if (value && RegisteredIn is { } scope)
                    foreach (var other in scope.Registered.OfType<RadioButton>())
                        if (other != this) other.IsChecked = false;
                CheckedChanged?.Invoke(this, new CheckedChangedEventArgs(value));
            }
        }

        public event EventHandler<CheckedChangedEventArgs>? CheckedChanged;
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        internal SelectionChangedEventArgs(IReadOnlyList<object> previousSelection, IReadOnlyList<object> currentSelection)
        {
            PreviousSelection = previousSelection;
            CurrentSelection = currentSelection;
        }

        public IReadOnlyList<object> PreviousSelection { get; }
        public IReadOnlyList<object> CurrentSelection { get; }
    }

    public class CollectionView : View
    {
        public IEnumerable? ItemsSource { get => G<IEnumerable?>(null); set => S(value); }
        public DataTemplate? ItemTemplate { get => G<DataTemplate?>(null); set => S(value); }
        public SelectionMode SelectionMode { get => G(SelectionMode.None); set => S(value); }

        public object? SelectedItem
        {
            get => G<object?>(null);
            set
            {
                var old = SelectedItem;
                if (Equals(old, value)) return;
                S(value);
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(old is null ? [] : [old], value is null ? [] : [value]));
            }
        }

        public event EventHandler<SelectionChangedEventArgs>? SelectionChanged;
    }

    public class ActivityIndicator : View { }

    public class BoxView : View
    {
        public Color Color { get => G<Color>(null!); set => S(value); }
    }

    public class SwipeItem : Element
    {
        public event EventHandler? Invoked;
    }

    public interface IGestureRecognizer { }

    public class GestureRecognizer : Element, IGestureRecognizer { }

    public class TappedEventArgs : EventArgs
    {
        /// <summary>
        /// The parameter is dropped and there is no Parameter property, unlike MAUI's
        /// TappedEventArgs, which exposes the gesture's CommandParameter.
        /// </summary>
        public TappedEventArgs(object? parameter) { }
    }

    public sealed class TapGestureRecognizer : GestureRecognizer
    {
        public event EventHandler<TappedEventArgs>? Tapped;
    }

    public class PointerEventArgs : EventArgs
    {
        // No pointer device here: positions are unknown.
        public Point? GetPosition(Element? relativeTo) => null;
    }

    public sealed class PointerGestureRecognizer : GestureRecognizer
    {
        public event EventHandler<PointerEventArgs>? PointerPressed;
        public event EventHandler<PointerEventArgs>? PointerMoved;
        public event EventHandler<PointerEventArgs>? PointerReleased;
    }
}
