/*
 * Defines the process-wide Prometheus metrics for the sub program: nine unlabeled connection,
 * reconnect and fade metrics, and one gauge of SignalR clients split by hub. All are created once
 * in the static constructor and registered with prometheus-net's default registry, which Startup
 * exposes at /metrics. SystemConfig calls InitializeMetrics at boot so the constructor runs before
 * any hub or connection touches a field.
 */
using Microsoft.Extensions.Logging;

namespace Renravio.Core.Sub;

public static class RenravioCoreMetrics
{
    /// <summary>
    /// Labeled by hub_name, so each distinct label value is its own time series; HubWithMetrics
    /// increments it as a connection opens and decrements it as the connection closes.
    /// </summary>
    public static readonly Prometheus.Gauge SignalRConnectedClients;
        public static readonly Prometheus.Gauge AudioSystemConnectionStatus;
        public static readonly Prometheus.Gauge ActiveAudioFades;
        /// <summary>
        /// Counters can only go up, so these two accumulate reconnects over the process lifetime,
        /// while the Gauge fields can move both ways.
        /// </summary>
        public static readonly Prometheus.Counter AudioSystemConnections;
        public static readonly Prometheus.Gauge MainConnectionStatus;
        public static readonly Prometheus.Gauge VideoSystemStatus;
        public static readonly Prometheus.Counter VideoSystemConnections;
        public static readonly Prometheus.Gauge RemoteManagerConnectionStatus;
        public static readonly Prometheus.Gauge ProxyServerConnectionStatus;
        public static readonly Prometheus.Gauge UserDecoderManagerConnectionStatus;

    /// <summary>
    /// Runs once, on first access to any member of the class. If a metric creation throws, the
    /// exception is logged instead of rethrown so the type still initializes, and every field
    /// assigned after the failing one stays null.
    /// </summary>
    static RenravioCoreMetrics()
    {
        try
        {
            // Initialize metrics
            AudioSystemConnections = Prometheus.Metrics.CreateCounter(
                "sub_program_connection_audio_connections",
                "How many reconnects for audio system");

            VideoSystemConnections = Prometheus.Metrics.CreateCounter(
                "sub_program_connection_video_connections",
                "How many reconnects for video system");

            MainConnectionStatus = Prometheus.Metrics.CreateGauge("sub_program_connection_main",
                "Is sub connected to main");

            RemoteManagerConnectionStatus = Prometheus.Metrics.CreateGauge(
                "sub_program_connection_remote_manager",
                "Is sub connected to remote manager system");

            ProxyServerConnectionStatus = Prometheus.Metrics.CreateGauge(
                "sub_program_connection_proxy_server", "Is sub connected to proxy server");

            UserDecoderManagerConnectionStatus = Prometheus.Metrics.CreateGauge(
                "sub_program_connection_udm", "Is sub connected to user decoder manager");

            VideoSystemStatus = Prometheus.Metrics.CreateGauge("sub_program_connection_video_system",
                "Is sub connected to video system");

            AudioSystemConnectionStatus = Prometheus.Metrics.CreateGauge(
                "sub_program_connection_audio_system",
                "Is sub connected to its audio system");

            ActiveAudioFades = Prometheus.Metrics.CreateGauge(
                "sub_program_audio_active_fades",
                "Number of currently active audio volume fades");
            
            // The only labeled metric, so callers must pass exactly one value, the hub name, to
            // WithLabels before calling Inc or Dec.
            SignalRConnectedClients = Prometheus.Metrics.CreateGauge(
                "sub_program_signalr_connected_clients",
                "Number of clients connected to signalr, by hub",new Prometheus.GaugeConfiguration()
                {
                    LabelNames = new[] { "hub_name" }
                });
        }
        catch (Exception ex)
        {
            // Log any initialization errors
            Serilog.Log.ForContext(typeof(RenravioCoreMetrics))
                .Error(ex, "Error in RenravioCoreMetrics");
        }
    }

    // Additional method to force initialization if needed
    public static void InitializeMetrics()
    {
        // This method can be called to ensure static constructor is executed
    }
}
