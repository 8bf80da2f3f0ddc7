// Replacement of the maker's FunctionalProgramming library: Option, Result and the members that ExtensionsBridge calls.
namespace FunctionalProgramming;

public readonly struct Unit
{
    public static readonly Unit Default = default;
}

public readonly struct NoneOption;

public readonly struct Option<T>
{
    internal Option(T value) => (Value, IsSome) = (value, true);
    internal T Value { get; }
    internal bool IsSome { get; }
    public static implicit operator Option<T>(NoneOption _) => default;
}

public readonly struct Result<T>
{
    internal Result(T value, Exception error) => (Value, Error) = (value, error);
    internal T Value { get; }
    internal Exception Error { get; }
}

public static class Prelude
{
    public static NoneOption None => default;
    public static Option<Unit> Some() => Some(Unit.Default);
    public static Option<T> Some<T>(T value) => new(value);
    public static Result<T> Ok<T>(T value) => new(value, null);
    public static Result<Unit> Failure(Exception error) => new(Unit.Default, error);
}

public static class FunctionalExtensions
{
    public static Option<T> AsOption<T>(this object value) => value is T t ? new(t) : default;
    public static Option<T> ThrowIfNone<T>(this Option<T> option, Func<Exception> error) => option.IsSome ? option : throw error();
    public static Option<T> Where<T>(this Option<T> option, Func<T, bool> predicate) => option.IsSome && predicate(option.Value) ? option : default;
    public static Option<R> Map<T, R>(this Option<T> option, Func<T, R> map) => option.IsSome ? new(map(option.Value)) : default;
    public static async Task<Option<R>> Map<T, R>(this Task<Option<T>> option, Func<T, R> map) => (await option).Map(map);

    public static async Task<Option<T>> IfNone<T>(this Option<T> option, Func<Task> ifNone)
    {
        if (!option.IsSome) await ifNone();
        return option;
    }

    public static async Task<Option<T>> Tap<T>(this Option<T> option, Func<T, Task> tap)
    {
        if (option.IsSome) await tap(option.Value);
        return option;
    }

    public static async Task<Option<T>> Tap<T>(this Task<Option<T>> option, Func<T, Task> tap) => await (await option).Tap(tap);

    public static async Task<R> Match<T, R>(this Task<Option<T>> option, Func<T, R> some, Func<R> none)
    {
        var value = await option;
        return value.IsSome ? some(value.Value) : none();
    }

    public static async Task MatchError<T>(this Task<Result<T>> result, Func<Exception, Task> error)
    {
        var value = await result;
        if (value.Error != null) await error(value.Error);
    }

    public static Task<T> AsTask<T>(this T value) => Task.FromResult(value);
    public static async Task Then<T>(this Task<T> task, Func<T, Task> then) => await then(await task);

    public static async Task Then(this Task task, Func<Task> then)
    {
        await task;
        await then();
    }

    public static Task Ignore<T>(this Task<T> task) => task;
}
