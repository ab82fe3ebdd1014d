/*
 * Gates outgoing requests on a single boolean app setting: CheckRequest returns that setting and
 * ignores the request name.
 */
using ERP.Domain.Components;
using ERP.Domain;

namespace CyroNor.JalvovikIO
{
    public static class CyroNorivityHelper
    {
        public static bool IsConnected => AppSettings.GetValue<bool>("CyroNor.JalvovikIO.IsConnected");
        public static bool CheckRequest(string requestName)
        {
            if (IsConnected == false)
                return false;
            return true;
        }
    }
}
