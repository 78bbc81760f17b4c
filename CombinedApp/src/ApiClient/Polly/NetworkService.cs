using Polly;

namespace CombinedApp.ApiClient.Polly;

/// <summary>
/// INetworkService on Polly retry policies. Any exception from the call is retried; once the
/// retries are used up the last exception is thrown to the caller.
/// </summary>
public class NetworkService : INetworkService
{
    /// <summary>
    /// Retries after the first attempt when the caller gives no count.
    /// </summary>
    private const int DefaultRetryCount = 3;

    public Task<T> Retry<T>(Func<Task<T>> func) => Retry(func, DefaultRetryCount);

    public Task<T> Retry<T>(Func<Task<T>> func, int retryCount) => Retry(func, retryCount, null);

    public Task<T> Retry<T>(Func<Task<T>> func, int retryCount, Func<Exception, int, Task> onRetry)
    {
        return Policy.Handle<Exception>()
            .RetryAsync(retryCount, (e, attempt) => onRetry?.Invoke(e, attempt) ?? Task.CompletedTask)
            .ExecuteAsync(func);
    }

    public Task<T> WaitAndRetry<T>(Func<Task<T>> func, Func<int, TimeSpan> sleepDurationProvider)
        => WaitAndRetry(func, sleepDurationProvider, DefaultRetryCount);

    public Task<T> WaitAndRetry<T>(Func<Task<T>> func, Func<int, TimeSpan> sleepDurationProvider, int retryCount)
        => WaitAndRetry(func, sleepDurationProvider, retryCount, null);

    public Task<T> WaitAndRetry<T>(Func<Task<T>> func, Func<int, TimeSpan> sleepDurationProvider, int retryCount, Func<Exception, TimeSpan, Task> onRetryAsync)
    {
        return Policy.Handle<Exception>()
            .WaitAndRetryAsync(retryCount, sleepDurationProvider, (e, delay) => onRetryAsync?.Invoke(e, delay) ?? Task.CompletedTask)
            .ExecuteAsync(func);
    }
}
