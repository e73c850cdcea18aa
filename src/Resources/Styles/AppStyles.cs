namespace PrireTix;

// The icon glyphs (Material Symbols code points, font "MaterialSymbols") that the XAML and code read
public class AppStyles : ResourceDictionary
{
    public AppStyles()
    {
        Add("IconMore", "\ue5d4");
        Add("IconAdd", "\ue145");
        Add("IconAddPlayer", "\ue7fe");
        Add("IconSort", "\ue164");
        Add("IconSubtract", "\ue15b");
        Add("IconSnooze", "\ue046");
        Add("IconLogout", "\ue9ba");
        Add("IconDelete", "\ue872");
    }
}
