// Stand-in for Furion's friendly exceptions (Furion is not served by the registry here): Oops.Oh(code)
// throws an exception that carries the code and its [ErrorCodeItemMetadata] message, answered as HTTP 400.
using System.Reflection;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace Furion.FriendlyException;

/// <summary>Marks an enum whose members are error codes.</summary>
[AttributeUsage(AttributeTargets.Enum)]
public sealed class ErrorCodeTypeAttribute : Attribute;

/// <summary>The message of one error code.</summary>
[AttributeUsage(AttributeTargets.Field)]
public sealed class ErrorCodeItemMetadataAttribute(string errorMessage) : Attribute
{
    public string ErrorMessage { get; } = errorMessage;
}

/// <summary>An error meant for the caller: its code and message are sent back.</summary>
public sealed class AppFriendlyException(string message, object errorCode) : Exception(message)
{
    public object ErrorCode { get; } = errorCode;
}

public static class Oops
{
    public static AppFriendlyException Oh(Enum errorCode) =>
        new(errorCode.GetType().GetField(errorCode.ToString())?.GetCustomAttribute<ErrorCodeItemMetadataAttribute>()?.ErrorMessage
            ?? errorCode.ToString(), errorCode);
}

internal sealed class FriendlyExceptionFilter : IExceptionFilter
{
    public void OnException(ExceptionContext context)
    {
        if (context.Exception is not AppFriendlyException exception) return;
        context.Result = new BadRequestObjectResult(new { code = exception.ErrorCode.ToString(), message = exception.Message });
        context.ExceptionHandled = true;
    }
}
