/*
 * Reads a trip weight either from the XPORT scale over TCP or from the last line of a text file,
 * and keeps a trip's tare, gross and net weights consistent. The TCP path sends one command,
 * requires an acknowledgement containing "+", and then parses the number from the following line.
 * Both readers throw with a localised message when the data cannot be used.
 * SetWeightAndUpdateOthers keeps net equal to gross minus tare, clears net when either side is
 * missing, and calls the supplied save action only if something changed.
 */
using ERP.Database;
using ERP.Domain.Utilities.MathExtensions;
using Infralution.Localization.Wpf.Properties;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace CyroNor.XPORT.TripWeightMeasurement
{
    public static class TripWeightMeasurementHelper
    {
        /// <summary>
        /// Timeout en ms pour le tcp
        /// </summary>
        static int timeoutMs = 5000;

        public static async Task<decimal> GetTripWeight(Trip trip)
        {
            decimal weight = 0;

            // The timeout source created next cancels 5000 ms after it is created, so connect,
            // send and both reads share one budget rather than getting 5000 ms each.
            using (var client = new TcpClient())
            {
                // --- ajout d'un timeout global ---
                var cts = new CancellationTokenSource(timeoutMs);

                // On va essayer la connection
                await client.ConnectAsync(XPORTManager.IPAddress, XPORTManager.Port, cts.Token);

                using (var stream = client.GetStream())
                {
                    // --- Timeout côté réception ---
                    stream.ReadTimeout = timeoutMs;
                    stream.WriteTimeout = timeoutMs;

                    // Envoi de la commande XPORT
                    byte[] data = Encoding.ASCII.GetBytes("SI\r\n");
                    await stream.WriteAsync(data, 0, data.Length, cts.Token);

                    // Lecture ACK immediate
                    byte[] ackBuffer = new byte[64];
                    int ackBytes = await stream.ReadAsync(ackBuffer, 0, ackBuffer.Length, cts.Token);
                    // Trim removes the newline that ends the acknowledgement. A newline left
                    // inside the text therefore means a second line arrived in the same read.
                    string ackResponse = Encoding.ASCII.GetString(ackBuffer, 0, ackBytes).Trim();

                    // XPORT doit repondre "+ACK" si c'est un type supporté
                    if (!ackResponse.Contains("+"))
                    {
                        // Any reply without a "+" is treated as unsupported and aborts the read.
                        throw new Exception(Resources.XPORT_UnhandledResponseFromScale_Text + ": " + ackResponse);
                    }

                    // Lecture de la donnee de pesee
                    // The weight line may come in the same read, after the acknowledgement's line;
                    // otherwise one read of up to 64 bytes is taken as the whole weight line.
                    string[] ackLines = ackResponse.Split(new[] { '\n' }, 2);
                    string response;
                    if (ackLines.Length > 1)
                    {
                        response = ackLines[1].Trim();
                    }
                    else
                    {
                        byte[] dataBuffer = new byte[64];
                        int readBytes = await stream.ReadAsync(dataBuffer, 0, dataBuffer.Length, cts.Token);
                        response = Encoding.ASCII.GetString(dataBuffer, 0, readBytes).Trim();
                    }

                    // Extraction du poids
                    string numeric = new string(response.Where(c => char.IsDigit(c) || c == '.' || c == '-').ToArray());

                    // Only digits, dots and minus signs were kept, so "S S   12.50 kg" becomes
                    // "12.50". Invariant culture makes "." the decimal separator whatever the
                    // machine's locale.
                    if (!decimal.TryParse(numeric, NumberStyles.Any, CultureInfo.InvariantCulture, out weight))
                    {
                        throw new Exception(Resources.XPORT_CannotParseResponse_Text + ": '" + response + "'");
                    }
                }
            }

            return weight;
        }

        public static async Task<decimal> GetTripWeightFromFile(Trip trip)
        {
            if (!File.Exists(XPORTManager.TextFileAttachmentPath))
            {
                throw new Exception(Resources.WMSAutoDocs_FileNotFoundOrInexistent_Text);
            }

            // Lire dernière ligne de la dernière page
            using (FileStream fs = new FileStream(XPORTManager.TextFileAttachmentPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // An empty file reads as a weight of 0 rather than as an error.
                if (fs.Length == 0) return 0;

                // The loop walks backwards from the last byte, prepending each byte it reads. Line
                // breaks met before any text are skipped, so a trailing "\r\n" does not produce an
                // empty line.
                long pos = fs.Length - 1;
                List<byte> lineBytes = new List<byte>();

                // Lire de la fin vers le début jusqu'au premier saut de ligne
                while (pos >= 0)
                {
                    fs.Seek(pos, SeekOrigin.Begin);
                    int readByte = fs.ReadByte();

                    if (readByte == '\n' || readByte == '\r')
                    {
                        if (lineBytes.Count == 0)
                        {
                            pos--;
                            continue;
                        }

                        break;
                    }

                    lineBytes.Insert(0, (byte)readByte);
                    pos--;
                }

                string lastLine = Encoding.UTF8.GetString(lineBytes.ToArray());
                if (string.IsNullOrWhiteSpace(lastLine)) return 0;

                // The line is split on single spaces: "Net 1250.5" gives "1250.5". A line that
                // ends with a space gives an empty last token, which returns 0.
                var lastToken = lastLine.Split(' ').LastOrDefault();

                if (string.IsNullOrWhiteSpace(lastToken)) return 0;

                // Parsed with the current culture, unlike the TCP path, so the decimal separator
                // depends on the machine's locale.
                if (decimal.TryParse(lastToken, out var lastTokenValue))
                {
                    return lastTokenValue;
                }
                else
                {
                    throw new Exception(Resources.XPORT_CannotConvertValueFromFile_Text);
                }
            }
        }

        /// <summary>
        /// Affecte la <paramref name="value"/> au champ <paramref name="propertyName"/>
        /// </summary>
        public static void SetWeightAndUpdateOthers(Trip trip, string propertyName, decimal? value, Action saveAction)
        {
            bool shouldSave = false;

            // The comparison uses lifted nullable equality, so setting the same value, including
            // null to null, changes nothing.
            if (propertyName == nameof(trip.TareWeight) && trip.TareWeight != value)
            {
                shouldSave = true;

                trip.TareWeight = value;

                if (trip.TareWeight != null && trip.GrossWeight != null)
                {
                    trip.NetWeight = trip.GrossWeight - trip.TareWeight;
                }

                // After a tare change, a known net also yields gross. With gross null, net 3000
                // and tare 1200, gross becomes 4200. With gross known, net was just recomputed, so
                // gross comes back unchanged: gross 5000 and tare 1200 give net 3800, and gross is
                // 5000 again.
                if (trip.TareWeight != null && trip.NetWeight != null)
                {
                    trip.GrossWeight = trip.TareWeight + trip.NetWeight;
                }
            }

            if (propertyName == nameof(trip.GrossWeight) && trip.GrossWeight != value)
            {
                shouldSave = true;

                trip.GrossWeight = value;

                if (trip.TareWeight != null && trip.GrossWeight != null)
                {
                    trip.NetWeight = trip.GrossWeight - trip.TareWeight;
                }
            }


            // Runs whatever the property name: once tare or gross is null, a stored net is cleared
            // and counts as a change.
            if (trip.TareWeight == null || trip.GrossWeight == null)
            {
                if (trip.NetWeight != null)
                {
                    shouldSave = true;

                    trip.NetWeight = null;
                }
            }

            if (shouldSave)
            {
                saveAction();
            }
        }
    }
}
