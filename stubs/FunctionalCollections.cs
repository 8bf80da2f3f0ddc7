// Replacement of the maker's FunctionalCollections library: the collection extensions that ExtensionsBridge calls.
using FunctionalProgramming;
using static FunctionalProgramming.Prelude;

namespace FunctionalCollections;

public static class CollectionExtensions
{
    public static Option<TValue> GetValueOrNone<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key) => dictionary.TryGetValue(key, out var value) ? Some(value) : None;

    public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
    {
        foreach (var item in items) action(item);
    }

    public static async Task ForEach<T>(this IEnumerable<T> items, Func<T, Task> action)
    {
        foreach (var item in items) await action(item);
    }
}
