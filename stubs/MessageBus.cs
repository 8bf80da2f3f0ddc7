// Replacement of the maker's MessageBus library: commands with a result channel, return addresses, timeouts and triggers.
using AgentModel;

namespace MessageBus;

public abstract class Command;

public abstract class Command<TResult>(Header<TResult> header) : Command
{
    public Header<TResult> Header { get; } = header;
}

public sealed record Header<TResult>(IMessageChannel<TResult> ResultChannel);

public interface IMessageChannel<T>
{
    Task Send(T message);
}

public interface IReturnAddress
{
    IMessageChannel<T> CreateSingleMessageChannel<T>(Func<T, Task> handle);
    Header<T> CreateHeader<T>(IMessageChannel<T> channel);
}

public sealed class ReturnAddress : IReturnAddress
{
    public IMessageChannel<T> CreateSingleMessageChannel<T>(Func<T, Task> handle) => new SingleMessageChannel<T>(handle);
    public Header<T> CreateHeader<T>(IMessageChannel<T> channel) => new(channel);

    /// <summary>The first message runs handle; later ones are dropped.</summary>
    private sealed class SingleMessageChannel<T>(Func<T, Task> handle) : IMessageChannel<T>
    {
        private int _sent;
        public Task Send(T message) => Interlocked.Exchange(ref _sent, 1) == 0 ? handle(message) : Task.CompletedTask;
    }
}

public interface ITimeoutProvider
{
    CancellationTokenSource Start(int milliseconds, Func<Task> expired, IAgent<Exception> errorHandler);
}

public sealed class TimeoutProvider : ITimeoutProvider
{
    public CancellationTokenSource Start(int milliseconds, Func<Task> expired, IAgent<Exception> errorHandler)
    {
        var timeout = new CancellationTokenSource();
        _ = Expire();
        return timeout;

        async Task Expire()
        {
            try
            {
                await Task.Delay(milliseconds, timeout.Token);
            }
            catch (OperationCanceledException)
            {
                return;
            }

            try
            {
                await expired();
            }
            catch (Exception e)
            {
                await errorHandler.Send(e);
            }
        }
    }
}

/// <summary>After count signals, runs ok if none was an error, else failure, and stops the timeout; later signals do nothing.</summary>
public sealed class Trigger(int count, Func<Task> ok, Func<Task> failure, CancellationTokenSource timeout)
{
    private int _errors;

    public static Trigger Create(Func<Task> ok, Func<Task> failure, CancellationTokenSource timeout) => new(1, ok, failure, timeout);
    public static Trigger<TResult, TError> Create<TResult, TError>(Func<TResult, Task> ok, Func<TError, Task> failure, CancellationTokenSource timeout) => new(ok, failure, timeout);
    public static Trigger CreateByCount(int count, Func<Task> failure, Func<Task> ok) => new(count, ok, failure, null);

    public Task Signal() => Count(0);
    public Task SignalError() => Count(1);

    private Task Count(int error)
    {
        Interlocked.Add(ref _errors, error);
        if (Interlocked.Decrement(ref count) != 0) return Task.CompletedTask;
        timeout?.Cancel();
        return Volatile.Read(ref _errors) == 0 ? ok() : failure();
    }
}

/// <summary>The first signal runs ok with its result or failure with its error and stops the timeout.</summary>
public sealed class Trigger<TResult, TError>(Func<TResult, Task> ok, Func<TError, Task> failure, CancellationTokenSource timeout)
{
    private int _fired;

    public Task Signal(TResult result) => Fire() ? ok(result) : Task.CompletedTask;
    public Task SignalError(TError error) => Fire() ? failure(error) : Task.CompletedTask;

    private bool Fire()
    {
        if (Interlocked.Exchange(ref _fired, 1) == 1) return false;
        timeout.Cancel();
        return true;
    }
}
