using CyroNor.XPORT.TripWeightMeasurement;
using ERP.Database;
using ERP.Domain.Components;
using ERP.Domain.Utilities.MathExtensions;
using Infralution.Localization.Wpf.Properties;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace CyroNor.XPORT
{
    /// <summary>
    /// Gère les échanges entre l'ERP et la balance XPORT
    /// </summary>
    public class XPORTManager
    {
        /// <summary>
        /// Obtient si le manager est connecté
        /// </summary>
        public static bool IsConnected => AppSettings.GetValue<bool>("CyroNor.XPORT.IsConnected");

        /// <summary>
        /// A utiliser pour verifier si on doit juste simplement relire la balance ou la valeur texte depuis l'attachement local
        /// </summary>
        public static bool ShouldUseTXTFile => AppSettings.GetValue<bool>("CyroNor.XPORT.ShouldUseTXTFile");

        /// <summary>
        /// Obtient le chemin de la pièce jointe à ouvrir pour la texte représentant la pesée
        /// </summary>
        public static string TextFileAttachmentPath => AppSettings.GetValue("CyroNor.XPORT.TextFileAttachmentPath");

        /// <summary>
        /// Obtient l'adresse IP du XPORT
        /// </summary>
        public static string IPAddress => AppSettings.GetValue("CyroNor.XPORT.IPAddress");

        /// <summary>
        /// Obtient le port du XPORT
        /// </summary>
        public static int Port => AppSettings.GetValue<int>("CyroNor.XPORT.Port");

        /// <summary>
        /// Returns an empty string on success and a user-facing message otherwise. Errors are
        /// returned as text, never thrown to the caller.
        /// </summary>
        public static async Task<string> GetTripWeight(int tripId, ErpDatabaseContainer dbContext, bool isGrossWeight)
        {
            if (!IsConnected)
            {
                return Resources.XPORT_DisabledInterface_Text;
            }

            // Scale mode needs an IP address and a non-zero port. File mode needs only the file
            // path.
            if (!ShouldUseTXTFile && (string.IsNullOrWhiteSpace(IPAddress) || MathExtensions.IsNullOrZero(Port)) ||
                ShouldUseTXTFile && string.IsNullOrWhiteSpace(TextFileAttachmentPath))
            {
                return Resources.XPORT_MissingScaleAddress_Text;
            }

            // The trip must come from dbContext so that the save below persists the new weights.
            var trip = dbContext.Trips.FirstOrDefault(x => x.Id == tripId);
            if (trip == null)
            {
                return Resources.XPORT_CannotFindTrip_Text;
            }

            try
            {
                decimal weight = 0;

                if (!ShouldUseTXTFile)
                {
                    weight = await TripWeightMeasurementHelper.GetTripWeight(trip);
                }
                else
                {
                    weight = await TripWeightMeasurementHelper.GetTripWeightFromFile(trip);
                }

                // When isGrossWeight is false, the reading is written to TareWeight.
                var propertyName = isGrossWeight ? nameof(trip.GrossWeight) : nameof(trip.TareWeight);

                // The save runs only if a weight actually changed. Otherwise the method returns an
                // empty string without writing to the database.
                TripWeightMeasurementHelper.SetWeightAndUpdateOthers(trip, propertyName, weight,
                    () =>
                    {
                        var rows = dbContext.SaveChanges();
                        // Exactly one row, the trip, is expected. Any other count is reported as a
                        // save error, even though SaveChanges has already committed.
                        if (rows != 1)
                        {
                            throw new Exception(Resources.Default_Notifications_ErrorSaving_Text);
                        }
                    }
                );

                return string.Empty;
            }
            catch (Exception exception)
            {
                // Socket, parse and save errors all come back as their message text.
                return exception.Message;
            }
        }
    }
}
