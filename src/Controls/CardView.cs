/*
 * Builds a bordered card in code: a two-column title row sits above BodyContent in a vertical
 * stack with 8 units of spacing. In the title row, the Title label takes the star-sized column and
 * HeaderContent sits in the auto-sized column to its right. Each bindable property writes straight
 * into its private part through a property-changed callback. So the parts are created once, in
 * field initializers, and the constructor only arranges them.
 */
namespace PrireTix.Controls;

// A plain card: a border holding the title with the header content beside it, and the body below
public class CardView : ContentView
{
    public static readonly BindableProperty TitleProperty = BindableProperty.Create(
        nameof(Title), typeof(string), typeof(CardView), string.Empty,
        propertyChanged: (bindable, oldValue, newValue) => ((CardView)bindable)._titleLabel.Text = (string)newValue);

    /// <summary>
    /// A null value clears the header slot. The callback runs only when the value changes, so
    /// leaving the default null keeps the slot empty.
    /// </summary>
    public static readonly BindableProperty HeaderContentProperty = BindableProperty.Create(
        nameof(HeaderContent), typeof(View), typeof(CardView),
        propertyChanged: (bindable, oldValue, newValue) => ((CardView)bindable)._header.Content = (View?)newValue);

    public static readonly BindableProperty BodyContentProperty = BindableProperty.Create(
        nameof(BodyContent), typeof(View), typeof(CardView),
        propertyChanged: (bindable, oldValue, newValue) => ((CardView)bindable)._body.Content = (View?)newValue);

    /// <summary>
    /// This is applied to the inner Border, not to the card view itself, so it changes how the
    /// bordered box is placed within the card's own space.
    /// </summary>
    public static readonly BindableProperty HorizontalCardOptionsProperty = BindableProperty.Create(
        nameof(HorizontalCardOptions), typeof(LayoutOptions), typeof(CardView), LayoutOptions.Fill,
        propertyChanged: (bindable, oldValue, newValue) => ((CardView)bindable)._border.HorizontalOptions = (LayoutOptions)newValue);

    private readonly Label _titleLabel = new()
    {
        FontSize = 18,
        FontAttributes = FontAttributes.Bold,
        VerticalOptions = LayoutOptions.Center
    };

    private readonly ContentView _header = new();
    private readonly ContentView _body = new();
    private readonly Border _border;

    public CardView()
    {
        // Column 1 is the Auto column, so the header content shrinks to its own width and the
        // title, left in the default column 0, gets the rest.
        Grid.SetColumn(_header, 1);

        var titleRow = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            }
        };
        titleRow.Children.Add(_titleLabel);
        titleRow.Children.Add(_header);

        _border = new Border
        {
            Padding = new Thickness(12),
            Content = new VerticalStackLayout { Spacing = 8, Children = { titleRow, _body } }
        };

        Content = _border;
    }

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public View? HeaderContent
    {
        get => (View?)GetValue(HeaderContentProperty);
        set => SetValue(HeaderContentProperty, value);
    }

    public View? BodyContent
    {
        get => (View?)GetValue(BodyContentProperty);
        set => SetValue(BodyContentProperty, value);
    }

    public LayoutOptions HorizontalCardOptions
    {
        get => (LayoutOptions)GetValue(HorizontalCardOptionsProperty);
        set => SetValue(HorizontalCardOptionsProperty, value);
    }
}
