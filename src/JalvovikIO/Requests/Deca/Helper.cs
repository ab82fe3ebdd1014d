/*
 * Talks to the remote document service through the shared JalvovikIOClient. Settings fetches the
 * activation data and caches it in static fields for ten minutes. Create uploads a PDF and the
 * JSON from DecaLawDocument.ToJson as one multipart form, and Revoke posts to a route built from a
 * hash. The throwing methods check the HTTP status and a non-null body, while the Try variants
 * catch every exception and return null or false instead.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using ERP.Domain.Components;
using RestSharp;

namespace CyroNor.JalvovikIO.Requests.Deca
{
    public class Helper
    {
        /// <summary>
        /// 5 * 1024 * 1024 = 5,242,880 bytes. Create rejects only files strictly larger, so a file
        /// of exactly this size is sent.
        /// </summary>
        public const long MaxPdfBytes = 5 * 1024 * 1024;
        private static readonly TimeSpan _settingsTtl = TimeSpan.FromMinutes(10);

        /// <summary>
        /// Static cache shared by every caller of Settings. _settingsLoadedAt matters only once
        /// _settings is non-null.
        /// </summary>
        private static DecaLawSettings _settings;
        private static DateTime _settingsLoadedAt;

        // Local configuration switch.
        public static bool ShouldSyncDeca
        {
            // Read from local app settings on every access, with no caching and separately from
            // the remote enabled flag.
            get { return AppSettings.GetValue<bool>("CyroNor.JalvovikIO.ShouldSyncDeca"); }
        }

        // Service settings (activation + defaults), cached.
        public static async Task<DecaLawSettings> Settings(bool force = false)
        {
            // A cache hit needs a loaded value, no force and an age under ten minutes. A value
            // loaded 9 minutes ago is returned as is; one loaded 11 minutes ago is fetched again.
            if (_settings != null && !force && DateTime.UtcNow - _settingsLoadedAt < _settingsTtl)
                return _settings;

            var request = new RestRequest(RoutesManager.DecaEnabled, Method.Get);
            var response = await JalvovikIOClient.Get().ExecuteAsync<DecaLawSettings>(request);
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
                throw new JalvovikIOExceptions("Api Error", String.Format("{0} - {1} {2}", response.StatusCode, response.Content, response.StatusDescription));
            if (response.Data == null)
                throw new JalvovikIOExceptions("Response Data Error", String.Format("{0}", response.StatusCode));

            // Reached only after both checks pass. A failed refresh therefore throws and leaves
            // the previous cached value and its timestamp untouched.
            _settings = response.Data;
            _settingsLoadedAt = DateTime.UtcNow;
            return _settings;
        }

        // Best-effort settings read: any failure returns null.
        public static async Task<DecaLawSettings> TrySettings(bool force = false)
        {
            // Every exception becomes null, including network and deserialization errors, so the
            // caller gets no reason for the failure.
            try { return await Settings(force); }
            catch (Exception) { return null; }
        }

        public static async Task<bool> IsEnabled()
        {
            var settings = await TrySettings();
            // A failed load counts as disabled, and the result may come from a cached value up to
            // ten minutes old.
            return settings != null && settings.enabled;
        }

        public static async Task<DecaLawDocumentResult> Create(DecaLawDocument document, string fileName)
        {
            if (document == null) throw new JalvovikIOExceptions("Error Building Body", "Documento mancante");
            // These checks run before any request is built. The order is missing document, then a
            // blank or missing path, then size.
            if (string.IsNullOrWhiteSpace(fileName) || !File.Exists(fileName))
                throw new JalvovikIOExceptions("Error Building Body", "PDF non trovato: " + fileName);
            if (new FileInfo(fileName).Length > MaxPdfBytes)
                throw new JalvovikIOExceptions("Error Building Body", String.Format("PDF oltre i 5 MB: {0}", new FileInfo(fileName).Length));

            var request = new RestRequest(RoutesManager.DecaUpload, Method.Post);
            // Forces multipart encoding so the PDF part and the JSON document field travel in one
            // form body.
            request.AlwaysMultipartFormData = true;
            request.AddFile("file", fileName, "application/pdf");
            request.AddParameter("document", document.ToJson(), true);

            var response = await JalvovikIOClient.Get().ExecuteAsync<DecaLawDocumentResult>(request);
            // Accepts 200 or 201. Any other status throws, carrying the status, the raw body and
            // the description.
            if (response.StatusCode != System.Net.HttpStatusCode.OK && response.StatusCode != System.Net.HttpStatusCode.Created)
                throw new JalvovikIOExceptions("Api Error", String.Format("{0} - {1} {2}", response.StatusCode, response.Content, response.StatusDescription));
            if (response.Data == null)
                throw new JalvovikIOExceptions("Response Data Error", String.Format("{0}", response.StatusCode));

            return response.Data;
        }

        // Best-effort wrapper: never throws, returns null on any failure.
        public static async Task<DecaLawDocumentResult> TryCreate(DecaLawDocument document, string fileName)
        {
            try { return await Create(document, fileName); }
            catch (Exception) { return null; }
        }

        // "Storno": revoke the document with this hash.
        public static async Task<DecaLawDocumentResult> Revoke(string hash)
        {
            if (string.IsNullOrWhiteSpace(hash)) throw new JalvovikIOExceptions("Error Building Body", "Hash mancante");

            // The hash is percent-escaped into a single path segment, e.g. "a/b" becomes "a%2Fb".
            // The revoke suffix is then appended after it.
            var request = new RestRequest(RoutesManager.DecaDocuments + "/" + Uri.EscapeDataString(hash) + RoutesManager.Revoke, Method.Post);
            var response = await JalvovikIOClient.Get().ExecuteAsync<DecaLawDocumentResult>(request);
            if (response.StatusCode != System.Net.HttpStatusCode.OK && response.StatusCode != System.Net.HttpStatusCode.Created)
                throw new JalvovikIOExceptions("Api Error", String.Format("{0} - {1} {2}", response.StatusCode, response.Content, response.StatusDescription));
            if (response.Data == null)
                throw new JalvovikIOExceptions("Response Data Error", String.Format("{0}", response.StatusCode));

            return response.Data;
        }

        // Convenience overload revoking by the document's hash.
        public static async Task<DecaLawDocumentResult> Revoke(DecaLawDocument document)
        {
            if (document == null) throw new JalvovikIOExceptions("Error Building Body", "Uscita mancante");
            // A null or blank hash on the document is rejected by the string overload.
            return await Revoke(document.hash);
        }

        // Best-effort wrapper: never throws, returns false on any failure.
        public static async Task<bool> TryRevoke(string hash)
        {
            // Revoke throws instead of returning null, so this is true whenever no exception
            // occurs.
            try { return await Revoke(hash) != null; }
            catch (Exception) { return false; }
        }
    }
}
