/*
 * Exposes connection settings and per-entity enable flags for the remote service. These properties
 * hold no values of their own; every access calls AppSettings again.
 */
using ERP.Domain.Components;

namespace CyroNor.ApiSAP
{
    public class SapManager
    {
        public static string Domain => AppSettings.GetValue("CyroNor.ApiSAP.Domain");

        public static string CompanyDb => AppSettings.GetValue("CyroNor.ApiSAP.CompanyDb");

        public static string Username => AppSettings.GetValue("CyroNor.ApiSAP.Username");

        public static string Password => AppSettings.GetValue("CyroNor.ApiSAP.Password");

        /// <summary>
        /// Each enable flag is read through GetValue&lt;bool&gt;, so the setting text must convert
        /// to a boolean.
        /// </summary>
        public static bool IsCustomerEnabled => AppSettings.GetValue<bool>("CyroNor.ApiSAP.Customer.IsEnabled");

        public static bool IsSupplierEnabled => AppSettings.GetValue<bool>("CyroNor.ApiSAP.Supplier.IsEnabled");

        public static bool IsProductEnabled => AppSettings.GetValue<bool>("CyroNor.ApiSAP.Product.IsEnabled");

        /// <summary>
        /// The key is spelled CrediNote, and the configuration entry has to match that spelling
        /// exactly.
        /// </summary>
        public static bool IsCrediNoteEnabled => AppSettings.GetValue<bool>("CyroNor.ApiSAP.CrediNote.IsEnabled");

        /// <summary>
        /// Uses a different key from CyroNorivityHelper.IsDispatchOrderEnabled, so the two flags can
        /// differ.
        /// </summary>
        public static bool IsDispatchOrderEnabled => AppSettings.GetValue<bool>("CyroNor.ApiSAP.DipatchOrder.IsEnabled");

    }
}
