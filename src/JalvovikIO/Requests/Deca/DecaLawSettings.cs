/*
 * Deserialized from the settings route by Helper.Settings and cached there for ten minutes.
 * Helper.IsEnabled reads enabled from it and treats a failed load as disabled.
 */
namespace CyroNor.JalvovikIO.Requests.Deca
{
    // Activation flag and optional defaults.
    public class DecaLawSettings
    {
        public bool enabled { get; set; }
        public string baseUrl { get; set; }
        public string effectiveFrom { get; set; }
        public long maxPdfBytes { get; set; }
        public string author { get; set; }
        public string shipperName { get; set; }
        public string shipperVatNumber { get; set; }
        public string shipperAddress { get; set; }
    }
}
