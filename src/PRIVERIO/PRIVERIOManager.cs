/*
 * Supplies the PRIVERIO credentials and company code, each read from settings on every access.
 */
using ERP.Domain;
using ERP.Domain.Components;
using ERP.Domain.Utilities.String;
using System.Data;
using System.Security.Policy;
using System.Text.Json;
using static System.Net.Mime.MediaTypeNames;

namespace CyroNor.PRIVERIO
{
    public class PRIVERIOManager
    {
        public static string Username { get { return AppSettings.GetValue("TrayAssembly.Username"); } }
        public static string Password { get { return AppSettings.GetValue("TrayAssembly.Password"); } }
        public static string CompanyCode 
        { 
            get 
            {
                string overrided = AppSettings.GetValue<string>("TrayAssembly.OverridedCompanyCode");
                // A non-blank override setting wins; otherwise the code comes from the active
                // license data, and the result feeds the client's tenant header.
                return string.IsNullOrWhiteSpace(overrided) ? ProductActivator.GetActiveLicenseData<string>("Customer.CompanyCode") : overrided;
            }
        }
    }
}
