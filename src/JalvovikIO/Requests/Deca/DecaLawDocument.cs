/*
 * Turns an upload record into JSON by hand. ToJson swaps a null pdf or data for an empty instance,
 * and each field helper returns a "name":value fragment or null. _Object then joins the non-null
 * fragments with commas inside braces. Strings go through _Escape, numbers use invariant culture,
 * and times are written as UTC with a Z or as a bare date.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace CyroNor.JalvovikIO.Requests.Deca
{
    /// <summary>
    /// PDF metadata written under "pdf" by ToJson. Null or blank members are left out, and size is
    /// written as plain invariant digits.
    /// </summary>
    public class DecaLawPdfMeta
    {
        public DateTime? creationDate { get; set; }
        public DateTime? modDate { get; set; }
        public string title { get; set; }
        public string author { get; set; }
        public string fileName { get; set; }
        public long? size { get; set; }
        public string sha256 { get; set; }
    }

    /// <summary>
    /// ToJson reads every property by name. A property added here must also be added to the _Object
    /// call, or it will not be sent.
    /// </summary>
    public class DecaLawDocument
    {
        public string hash { get; set; }
        public string guid { get; set; }
        public string url { get; set; }
        public int productTransactionId { get; set; }
        public string documentNumber { get; set; }
        public DateTime? documentDate { get; set; }
        public string parentHash { get; set; }
        public DateTime? printedAt { get; set; }
        public DecaLawPdfMeta pdf { get; set; }
        public DecaLawData data { get; set; }
        public int? solmelioAttachmentId { get; set; }
        public string sourceSystem { get; set; }

        // Hand-written serialization: empty values are left out of the output.
        public string ToJson()
        {
            // These assignments stay on the object, so after ToJson runs, pdf and data read as
            // empty instances rather than null.
            if (data == null) data = new DecaLawData();
            if (pdf == null) pdf = new DecaLawPdfMeta();

            // Field order here is the output order. productTransactionId is a non-nullable int, so
            // it is always written, even as 0. A blank sourceSystem is sent as jalvovik-erp.
            return _Object(
                _Str("hash", hash),
                _Str("guid", guid),
                _Str("url", url),
                _Int("productTransactionId", productTransactionId),
                _Str("documentNumber", documentNumber),
                _Day("documentDate", documentDate),
                _Str("parentHash", parentHash),
                _Utc("printedAt", printedAt),
                _Obj("pdf", _Object(
                    _Utc("creationDate", pdf.creationDate),
                    _Utc("modDate", pdf.modDate),
                    _Str("title", pdf.title),
                    _Str("author", pdf.author),
                    _Str("fileName", pdf.fileName),
                    _Long("size", pdf.size),
                    _Str("sha256", pdf.sha256))),
                _Obj("data", _Object(
                    _Str("shipperName", data.shipperName),
                    _Str("shipperVatNumber", data.shipperVatNumber),
                    _Str("shipperAddress", data.shipperAddress),
                    _Str("carrierName", data.carrierName),
                    _Str("carrierVatNumber", data.carrierVatNumber),
                    _Str("holderName", data.holderName),
                    _Str("holderCode", data.holderCode),
                    _Str("holderVatNumber", data.holderVatNumber),
                    _Str("depositDescription", data.depositDescription),
                    _Str("depositAddress", data.depositAddress),
                    _Str("depositCap", data.depositCap),
                    _Str("depositCityName", data.depositCityName),
                    _Str("depositProvinceCode", data.depositProvinceCode),
                    _Str("destinationName", data.destinationName),
                    _Str("destinationAddress", data.destinationAddress),
                    _Str("destinationLocation", data.destinationLocation),
                    _Str("appearanceDescription", data.appearanceDescription),
                    _Num("grossWeight", data.grossWeight),
                    _Num("netWeight", data.netWeight),
                    _Utc("transportDateTime", data.transportDateTime),
                    _Str("licensePlate", data.licensePlate),
                    _Str("trailerLicensePlate", data.trailerLicensePlate))),
                _Int("solmelioAttachmentId", solmelioAttachmentId),
                _Str("sourceSystem", string.IsNullOrWhiteSpace(sourceSystem) ? "jalvovik-erp" : sourceSystem)
            );
        }

        /// <summary>
        /// Dropping nulls before the join means omitted fields leave no stray commas. For example,
        /// _Object(null, "\"a\":1") gives {"a":1}, and all-null parts give {}.
        /// </summary>
        private static string _Object(params string[] parts) { return "{" + string.Join(",", parts.Where(p => p != null)) + "}"; }
        /// <summary>
        /// _Object never returns null, so "pdf" and "data" are always present, written as {} when
        /// all their members are empty.
        /// </summary>
        private static string _Obj(string name, string json) { return json == null ? null : "\"" + name + "\":" + json; }

        /// <summary>
        /// Null, empty and whitespace-only values are omitted. Any other value keeps its
        /// surrounding spaces and is quoted and escaped by _Escape.
        /// </summary>
        private static string _Str(string name, string value) { return string.IsNullOrWhiteSpace(value) ? null : "\"" + name + "\":" + _Escape(value); }
        private static string _Int(string name, int? value) { return value == null ? null : "\"" + name + "\":" + value.Value.ToString(CultureInfo.InvariantCulture); }
        private static string _Long(string name, long? value) { return value == null ? null : "\"" + name + "\":" + value.Value.ToString(CultureInfo.InvariantCulture); }
        /// <summary>
        /// Invariant culture keeps a dot as the decimal separator whatever the machine culture is.
        /// </summary>
        private static string _Num(string name, decimal? value) { return value == null ? null : "\"" + name + "\":" + value.Value.ToString(CultureInfo.InvariantCulture); }

        // Converted to UTC and serialized with a trailing Z.
        private static string _Utc(string name, DateTime? value) { return value.HasValue ? "\"" + name + "\":\"" + value.Value.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture) + "\"" : null; }
        /// <summary>
        /// Writes only the date part of the value as stored, with no UTC conversion. _Utc's
        /// conversion could move a late-evening local time onto the next day; this does not.
        /// </summary>
        private static string _Day(string name, DateTime? value) { return value.HasValue ? "\"" + name + "\":\"" + value.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "\"" : null; }

        /// <summary>
        /// Wraps the value in quotes and escapes the quote, the backslash and control characters.
        /// Every other character, including non-ASCII text, is copied unchanged.
        /// </summary>
        private static string _Escape(string value)
        {
            var sb = new StringBuilder(value.Length + 2);
            sb.Append('"');
            foreach (var c in value)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
            return sb.ToString();
        }
    }
}
