/*
 * Wraps every hub method call, connect and disconnect in a Serilog log context that carries the
 * connection's client metadata, so log events written during that call get a ClientMeta property.
 * The metadata is read from the connection's Items under the key HubWithMetrics defines. The
 * property is pushed before next runs and popped when the using block ends, after the awaited call
 * has finished.
 */
using Microsoft.AspNetCore.SignalR;
using Serilog.Context;

namespace Renravio.Core.Sub.SignalR.Logging;

public sealed class ClientMetadataHubFilter : IHubFilter
{
    private const string LogProperty = "ClientMeta";

    public async ValueTask<object?> InvokeMethodAsync(HubInvocationContext invocationContext,
        Func<HubInvocationContext, ValueTask<object?>> next)
    {
        using (PushClientMeta(invocationContext.Context))
        {
            return await next.Invoke(invocationContext);
        }
    }

    public async Task OnConnectedAsync(HubLifetimeContext context, Func<HubLifetimeContext, Task> next)
    {
        using (PushClientMeta(context.Context))
        {
            await next.Invoke(context);
        }
    }

    public async Task OnDisconnectedAsync(HubLifetimeContext context, Exception? exception,
        Func<HubLifetimeContext, Exception?, Task> next)
    {
        using (PushClientMeta(context.Context))
        {
            await next.Invoke(context, exception);
        }
    }

    /// <summary>
    /// Only a non-empty string dictionary is pushed, destructured into its entries. Any other
    /// value, or an empty one, yields a no-op disposable, so the using blocks work the same either
    /// way.
    /// </summary>
    private static IDisposable PushClientMeta(HubCallerContext ctx)
        => ctx.Items[HubWithMetrics.MetadataKey] is Dictionary<string, string> { Count: > 0 } bag
            ? LogContext.PushProperty(LogProperty, bag, destructureObjects: true)
            : NullDisposable.Instance;

    private sealed class NullDisposable : IDisposable
    {
        public static readonly NullDisposable Instance = new();

        public void Dispose()
        {
        }
    }
}
