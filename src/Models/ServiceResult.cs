using Renravio.Core.Sub.Helpers;
using Renravio.Core.Sub.Services;

namespace Renravio.Core.Sub.Models;

/// <summary>
/// A generic class that represents the result of a service operation,
/// which can either be a success with data, or a failure with an error response.
/// </summary>
/// <typeparam name="T">The type of data returned on success.</typeparam>
public class ServiceResult<T>
{
    /// <summary>
    /// Only the field matching IsSuccess is set; the other keeps its default.
    /// </summary>
    public bool IsSuccess { get; set; }
    public T Data { get; set; }
    public CwsResponse ErrorResponse { get; set; }

    public static ServiceResult<T> Success(T data)
    {
        return new ServiceResult<T> { IsSuccess = true, Data = data };
    }

    /// <summary>
    /// On failure Data stays default(T), so callers must check IsSuccess before reading it.
    /// </summary>
    public static ServiceResult<T> Failure(CwsResponse message)
    {
        return new ServiceResult<T> { IsSuccess = false, ErrorResponse = message };
    }
}

/// <summary>
/// A non-generic class for situations where the service operation does not return data.
/// </summary>
public class ServiceResult : ServiceResult<object>
{
    public static ServiceResult Success()
    {
        return new ServiceResult { IsSuccess = true, Data = null };
    }

    public static ServiceResult Success(object data)
    {
        return new ServiceResult { IsSuccess = true, Data = data };
    }

    /// <summary>
    /// This hides the base Failure so the call returns the non-generic type.
    /// </summary>
    public static new ServiceResult Failure(CwsResponse message)
    {
        return new ServiceResult { IsSuccess = false, ErrorResponse = message };
    }
}
