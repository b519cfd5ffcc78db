/*
 * Base hub that keeps the per-hub connected-clients gauge in step with SignalR connection events.
 * It also lets a client attach a bounded set of string key/value pairs to its connection.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;
using Prometheus;
using Serilog;

namespace Renravio.Core.Sub.SignalR;

public abstract class HubWithMetrics : Hub
{
    public const string MetadataKey = "__client_metadata";

    private const int MaxKeys     = 16;
    private const int MaxValueLen = 256;
    
    
    protected abstract string GetMetricLabel();

    /// <summary>
    /// GetMetricLabel must return the same value on connect and disconnect, or the decrement lands
    /// on a different series than the increment.
    /// </summary>
    public override Task OnConnectedAsync()
    {
        RenravioCoreMetrics.SignalRConnectedClients
            .WithLabels(GetMetricLabel()).Inc();
        return base.OnConnectedAsync();
    }

    public override Task OnDisconnectedAsync(Exception exception)
    {
        RenravioCoreMetrics.SignalRConnectedClients
            .WithLabels(GetMetricLabel()).Dec();
        return base.OnDisconnectedAsync(exception);
    }

    /// <summary>
    /// Stored in Context.Items, so the metadata lives only as long as this connection. Empty keys
    /// are skipped and null values become empty strings. Once 16 keys are held, new keys are
    /// dropped but existing ones still update, and a 300-char value is cut to its first 256.
    /// </summary>
    public Task ReportMetadata(Dictionary<string, string> metadata)
    {
        if (metadata == null || metadata.Count == 0) return Task.CompletedTask;

        // Merge with existing metadata if present
        var existing = Context.Items.TryGetValue(MetadataKey, out var raw) && raw is Dictionary<string, string> d
            ? d
            : new Dictionary<string, string>(StringComparer.Ordinal);

        foreach (var kv in metadata)
        {
            if (string.IsNullOrEmpty(kv.Key)) continue;
            if (existing.Count >= MaxKeys && !existing.ContainsKey(kv.Key)) continue;

            var v = kv.Value ?? string.Empty;
            if (v.Length > MaxValueLen) v = v[..MaxValueLen];
            existing[kv.Key] = v;
        }

        Context.Items[MetadataKey] = existing;
        return Task.CompletedTask;
    }
}
