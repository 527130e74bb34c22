using System.Net;
using Polly;
using Polly.Retry;

namespace Drademex.Launcher.Client.Internal;

/// <summary>
/// Shared Polly retry pipeline for transient network errors (3 retries, 1s exponential backoff).
/// </summary>
internal static class RetryPolicy
{
    private const int MaxRetries = 3;

    public static ResiliencePipeline<HttpResponseMessage> CreateHttpRetryPipeline()
    {
        return new ResiliencePipelineBuilder<HttpResponseMessage>()
            .AddRetry(new RetryStrategyOptions<HttpResponseMessage>
            {
                ShouldHandle = new PredicateBuilder<HttpResponseMessage>()
                    .HandleResult(r => !r.IsSuccessStatusCode && IsTransientStatusCode(r.StatusCode))
                    .Handle<HttpRequestException>()
                    .Handle<TaskCanceledException>(ex => !ex.CancellationToken.IsCancellationRequested),
                MaxRetryAttempts = MaxRetries,
                Delay = TimeSpan.FromSeconds(1),
                BackoffType = DelayBackoffType.Exponential,
                UseJitter = true,
            })
            .Build();
    }

    public static async Task<T> ExecuteWithRetryAsync<T>(
        Func<CancellationToken, Task<T>> action,
        CancellationToken ct = default)
    {
        var pipeline = new ResiliencePipelineBuilder<T>()
            .AddRetry(new RetryStrategyOptions<T>
            {
                ShouldHandle = new PredicateBuilder<T>()
                    .Handle<HttpRequestException>()
                    .Handle<TaskCanceledException>(ex => !ex.CancellationToken.IsCancellationRequested),
                MaxRetryAttempts = MaxRetries,
                Delay = TimeSpan.FromSeconds(1),
                BackoffType = DelayBackoffType.Exponential,
                UseJitter = true,
            })
            .Build();

        return await pipeline.ExecuteAsync(async token =>
                await action(token).ConfigureAwait(false), ct)
            .ConfigureAwait(false);
    }

    private static bool IsTransientStatusCode(HttpStatusCode statusCode)
    {
        // 5xx errors, 408 (request timeout) and 429 (rate limited) are transient
        return statusCode >= HttpStatusCode.InternalServerError ||
               statusCode == HttpStatusCode.RequestTimeout ||
               statusCode == HttpStatusCode.TooManyRequests;
    }
}
