// Stand-in for the common library's Response<T>: a result with its status, value and message.
namespace Prireto.Common.Core;

public enum ResponseStatus
{
    Success,
    Warning,
    Error
}

public class Response<T>
{
    public ResponseStatus Status { get; private init; }
    public T? Value { get; private init; }
    public string? Message { get; private init; }
    public string? Source { get; private init; }

    public static Response<T> Success(T value)
        => new() { Status = ResponseStatus.Success, Value = value };

    public static Response<T> Warning(T value, string message, string source)
        => new() { Status = ResponseStatus.Warning, Value = value, Message = message, Source = source };

    public static Response<T> Error(string message, string source)
        => new() { Status = ResponseStatus.Error, Message = message, Source = source };
}
