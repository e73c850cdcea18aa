/*
 * Chooses how many rows and columns to split a display area into, so that equally sized court
 * views can be scaled as large as possible.
 */
namespace PrireTix.Controls.Util;

public record DisplayLayout(int Rows, int Columns, double ContentScale);

public static class DisplayLayoutCalculator
{
    // The grid of courts that shows each court largest: every column count is tried
    public static DisplayLayout Calculate(double width, double height, int courts, double baseWidth, double baseHeight)
    {
        DisplayLayout? best = null;

        for (int columns = 1; columns <= courts; columns++)
        {
            int rows = (int)Math.Ceiling(courts / (double)columns);
            // The tighter axis limits the scale. For example, 5 courts in 2 columns need 3 rows,
            // so a 1000x600 area with 400x200 courts gives min(1.25, 1.0) = 1.0.
            double scale = Math.Min(width / (columns * baseWidth), height / (rows * baseHeight));

            // The strict comparison keeps the smaller column count when two counts tie.
            if (best == null || scale > best.ContentScale)
                best = new DisplayLayout(rows, columns, scale);
        }

        // The fallback is reached only when courts is below 1, because then the loop never runs.
        return best ?? new DisplayLayout(1, 1, Math.Min(width / baseWidth, height / baseHeight));
    }
}
