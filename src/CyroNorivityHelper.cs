/*
 * Queues outbound interface requests by inserting a CyroNorion row keyed "class#request", but only
 * after the named module's CheckRequest accepts the request. Overloads either write through a
 * caller's context or open their own from the selected connection string, dispose it afterwards,
 * and delegate to the context overload. CheckRequest routes the class name to a per-module helper
 * by exact match, and any unrecognised class is refused, so nothing is stored.
 */
using CyroNor.Peltezo;
using ERP.Database;
using ERP.Domain.Components;
using ERP.Domain;
using ERP.Domain.Utilities;
using ERP.Domain.Operations;

namespace CyroNor
{
    /// <summary>
    /// Manager de transfert de donnees vers les modules d'interface (API)
    /// </summary>
    public class CyroNorivityHelper
    {
        /// <summary>
        /// request of type [Peltezo] [API]
        /// </summary>
        public static void Request(ErpDatabaseContainer dbContext, int userId, string className, string requestName, int tableRecordId)
        {
            // Null or empty names end the call silently, with no row written and no error raised.
            if (string.IsNullOrEmpty(className)) return;
            if (string.IsNullOrEmpty(requestName)) return;

            // The check runs before the entity exists, so a refused request leaves the context
            // untouched.
            if(CheckRequest(className, requestName))
            {
                // The key is built as class, "#", request: for example "SAP" and "Export" give
                // "SAP#Export". ErrorMessage starts as an empty string rather than null.
                CyroNorion cyroNorion = new CyroNorion() { CyroNorClass = className + "#" + requestName, ApplicantUserId = userId, TableRecordId = tableRecordId, ErrorMessage = string.Empty };
                dbContext.CyroNorions.Add(cyroNorion);
                // SaveChanges commits every pending change tracked by the given context, not only
                // this new row.
                dbContext.SaveChanges();
            }
        }

        public static void Request(int userId, string className, string requestName, int tableRecordId)
        {
            // The context lives only for this call and is disposed once the row has been saved.
            using (var context = new ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
            {
                Request(context, userId, className, requestName, tableRecordId);
            }
        }

        /// <summary>
        /// request of type [Peltezo] [API]
        /// </summary>
        public static void Request(ErpDatabaseContainer dbContext, int userId, string cyroNorClass, int tableRecordId, string note = null)
        {
            if (string.IsNullOrEmpty(cyroNorClass)) return;

            // The entity is built before the check because the class and request names are read
            // back from its CyroNorClass key. The note goes into ImportCode.
            CyroNorion cyroNorion = new CyroNorion() { CyroNorClass = cyroNorClass, ApplicantUserId = userId, TableRecordId = tableRecordId, ErrorMessage = string.Empty, ImportCode = note };
            var (className, requestName) = (cyroNorion.ClassName, cyroNorion.RequestName);

            if (CheckRequest(className, requestName))
            {
                dbContext.CyroNorions.Add(cyroNorion);
                dbContext.SaveChanges();
            }
        }

        /// <summary>
        /// This overload passes no note, so ImportCode is left null on rows created through it.
        /// </summary>
        public static void Request(int userId, string cyroNorClass, int tableRecordId)
        {
            using (var context = new ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
            {
                Request(context, userId, cyroNorClass, tableRecordId);
            }
        }

        /// <summary>
        /// Gets whether request should be accepted
        /// </summary>
        /// <param name="className">transfer module name</param>
        /// <param name="requestName">request name</param>
        public static bool CheckRequest(string className, string requestName)
        {
            // Matching is case-sensitive and exact, so "sap" or "Sap" falls to the default and
            // returns false.
            switch (className)
            {
                case "Peltezo":
                    // Each module decides acceptance from the request name alone, because the
                    // class name is not passed on.
                    return Peltezo.CyroNorivityHelper.CheckRequest(requestName);
                case "SAP":
                    return SAP.CyroNorivityHelper.CheckRequest(requestName);
                case "ApiSAP":
                    return ApiSAP.CyroNorivityHelper.CheckRequest(requestName);
                case "NTS":
                    return NTS.CyroNorivityHelper.CheckRequest(requestName);
                case "ITECH":
                    return ITECH.CyroNorivityHelper.CheckRequest(requestName);
                case "DPY":
                    return DPY.CyroNorivityHelper.CheckRequest(requestName);
                case "Esolver":
                    return Esolver.CyroNorivityHelper.CheckRequest(requestName);
                case "Ellarix":
                    return Ellarix.CyroNorivityHelper.CheckRequest(requestName);
                case "JalvovikIO":
                    return JalvovikIO.CyroNorivityHelper.CheckRequest(requestName);
                case "ZEBRA":
                    return ZEBRA.CyroNorivityHelper.CheckRequest(requestName);
                default:
                    return false;
            }
        }

    }
}
