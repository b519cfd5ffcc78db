namespace Renravio.Core.Sub
{
    /// <summary>
    /// LicenseKey is settable, so ValidateLicense should be evaluated against the current key.
    /// </summary>
    public interface ISystemConfig
    {
        /// <summary>
        /// Sets or retrieve the system’s license key
        /// </summary>
        public string LicenseKey { get; set; }
        /// <summary>
        /// Verifies system’s license 
        /// </summary>
        public bool ValidateLicense();
    }
}
