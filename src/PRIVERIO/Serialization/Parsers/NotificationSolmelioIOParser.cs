/*
 * Builds a NotificationObjectModel addressed to one external id, with fixed heading and content
 * text keyed by the language codes en, it and es. Nothing is read from the database or from any
 * notification record.
 */
using CyroNor.PRIVERIO.Serialization.ObjectModels;
using System.Collections.Generic;

namespace CyroNor.PRIVERIO.Serialization.Parsers
{
    public class NotificationSolmelioIOParser : ERP.Domain.BaseSolmelioIOParser
    {
        #region Methods: Public

        /// <summary>
        /// Returns null for a null id. Otherwise each call builds new dictionaries and a
        /// one-element ids list holding externalId.
        /// </summary>
        public static NotificationObjectModel Encode(string externalId)
        {
            if (externalId == null)
            {
                return null;
            }

            Dictionary<string, string> headings = new Dictionary<string, string>();
            Dictionary<string, string> contents = new Dictionary<string, string>();
            
            
            headings.Add("en", "Test Notification");
            headings.Add("it", "Test Notifica");
            headings.Add("es", "Test Notificaciones");


            contents.Add("en", "This is a notification");
            contents.Add("it", "Questa è una notifica");
            contents.Add("es", "Porche te chierooo");


            List<string> idsLocal = new List<string> { externalId };

            var objectModel = new NotificationObjectModel()
            {
                headings = headings,
                contents = contents,
                ids = idsLocal,
            };

            return objectModel;
        }

        #endregion
    }
}
