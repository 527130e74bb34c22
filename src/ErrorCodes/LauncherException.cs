namespace Drademex.Launcher.Client.ErrorCodes;

/// <summary>
/// Exception with a structured error code for telemetry.
/// </summary>
public class LauncherException : Exception
{
    /// <summary>
    /// Structured error code for this failure.
    /// </summary>
    public LauncherErrorCode ErrorCode { get; }

    /// <summary>
    /// Creates a new <see cref="LauncherException"/> with the specified error code and message.
    /// </summary>
    public LauncherException(LauncherErrorCode errorCode, string message) : base(message)
    {
        ErrorCode = errorCode;
    }

    /// <summary>
    /// Creates a new <see cref="LauncherException"/> with the specified error code, message, and inner exception.
    /// </summary>
    public LauncherException(LauncherErrorCode errorCode, string message, Exception innerException) : base(message, innerException)
    {
        ErrorCode = errorCode;
    }

    /// <summary>
    /// Creates a <see cref="LauncherException"/> from a caught exception, automatically determining the <see cref="LauncherErrorCode"/>.
    /// </summary>
    public static LauncherException FromNetworkException(Exception ex)
    {
        return ex switch
        {
            HttpRequestException httpEx when httpEx.Message.Contains("SSL") =>
                new LauncherException(LauncherErrorCode.SslError, "SSL/TLS error", ex),
            HttpRequestException httpEx =>
                new LauncherException(LauncherErrorCode.ServerUnreachable, "Server unreachable", ex),
            TaskCanceledException tce when !tce.CancellationToken.IsCancellationRequested =>
                new LauncherException(LauncherErrorCode.Timeout, "Request timed out", ex),
            OperationCanceledException =>
                new LauncherException(LauncherErrorCode.Cancelled, "Operation cancelled", ex),
            TimeoutException =>
                new LauncherException(LauncherErrorCode.Timeout, "Request timed out", ex),
            _ =>
                new LauncherException(LauncherErrorCode.Unknown, ex.Message, ex),
        };
    }

    /// <summary>
    /// Returns a string that represents the current object.
    /// </summary>
    public override string ToString() => $"[{ErrorCode}] {Message}";
}
