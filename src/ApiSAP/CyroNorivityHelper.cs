/*
 * Fixed switches for the request flows: a configured flag for dispatch orders, a hard-coded set of
 * accepted request names, and a list of notification recipients.
 */
using ERP.Domain.Components;
using System.Collections.Generic;
using System.Linq;

namespace CyroNor.ApiSAP
{
    public static class CyroNorivityHelper
    {
        public static bool IsDispatchOrderEnabled => AppSettings.GetValue<bool>("CyroNor.SAP.DispatchOrder.IsEnabled");

        /// <summary>
        /// Matching is exact and case-sensitive. DispatchOrder, Invoice and CustomerRisk return
        /// true; any other name, including null, falls to default and returns false.
        /// </summary>
        public static bool CheckRequest(string requestName)
        {
            switch (requestName)
            {
                case "DispatchOrder": 
                    return true;
                case "Invoice":
                    return true;
                case "CustomerRisk":
                    return true;
                default:
                    return false;
            } 
        }

        /// <summary>
        /// The result does not depend on requestName, and Distinct over this one-element list
        /// returns it unchanged.
        /// </summary>
        public static List<int> GetNotificationUsers(string requestName)
        {
            List<int> outList = new List<int> { 1 };
            return outList.Distinct().ToList();
        }
    }
}
