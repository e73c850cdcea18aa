/*
 * One more-menu entry: glyph, label, separator and destructive flags, and an async action.
 */
namespace PrireTix.Models;

public class MenuItemModel
{
    public string Icon { get; set; } = string.Empty;
    public string Text { get; set; } = string.Empty;
    public bool IsSeparator { get; set; }
    public bool IsDestructive { get; set; }
    public Func<Task>? Action { get; set; }
}
