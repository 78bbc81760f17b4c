/*
 * Runs an async call again when it fails, either right away (Retry) or after a delay
 * (WaitAndRetry). Each overload adds a retry count, a callback run before each new attempt, or
 * both.
 */
namespace CombinedApp.ApiClient.Polly;

public interface INetworkService
{
    Task<T> Retry<T>(Func<Task<T>> func);

    Task<T> Retry<T>(Func<Task<T>> func, int retryCount);

    Task<T> Retry<T>(Func<Task<T>> func, int retryCount, Func<Exception, int, Task>? onRetry);

    Task<T> WaitAndRetry<T>(Func<Task<T>> func, Func<int, TimeSpan> sleepDurationProvider);

    Task<T> WaitAndRetry<T>(Func<Task<T>> func, Func<int, TimeSpan> sleepDurationProvider, int retryCount);

    Task<T> WaitAndRetry<T>(Func<Task<T>> func, Func<int, TimeSpan> sleepDurationProvider, int retryCount, Func<Exception, TimeSpan, Task>? onRetryAsync);
}
