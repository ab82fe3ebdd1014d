/*
 * Reads its values on every access: the username and password from app settings, the company code
 * from the active license, and the Deca law flag from app settings.
 */
using ERP.Domain;
using ERP.Domain.Components;

namespace CyroNor.JalvovikIO
{
    public class JalvovikIOManager
    {
        public static string Username => AppSettings.GetValue("TrayAssembly.Username");
        public static string Password => AppSettings.GetValue("TrayAssembly.Password");
        public static string CompanyCode => ProductActivator.GetActiveLicenseData<string>("Customer.CompanyCode");
        public static bool IsDecaLawEnabled => AppSettings.GetValue<bool>("WebApp.IsDecaLawEnabled");
    }
}
