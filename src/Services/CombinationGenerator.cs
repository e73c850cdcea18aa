/*
 * Lazily yields every same-size subset of a list in source order. A recursive helper fills one
 * shared array slot by slot and yields a copy when it is full.
 */
namespace PrireTix.Services;

internal static class CombinationGenerator
{
    public static IEnumerable<List<T>> GetCombinations<T>(List<T> list, int length)
    {
        if (length < 0)
            yield break;

        if (length > list.Count)
            yield break;

        T[] combination = new T[length];

        foreach (var result in GetCombinations(list, combination, 0, 0, length))
        {
            yield return result;
        }
    }

    private static IEnumerable<List<T>> GetCombinations<T>(
       List<T> source,
       T[] combination,
       int startIndex,
       int depth,
       int length)
    {
        // Length zero arrives here at once, yielding one empty list.
        if (depth == length)
        {
            yield return combination.ToList();
        }
        else
        {
            // The bound leaves enough items for the later slots: with 4 items and length 2, depth
            // 0 tries indices 0 to 2.
            for (int i = startIndex; i <= source.Count - (length - depth); i++)
            {
                combination[depth] = source[i];

                foreach (var result in GetCombinations(
                    source,
                    combination,
                    i + 1,
                    depth + 1,
                    length))
                {
                    yield return result;
                }
            }
        }
    }
}
