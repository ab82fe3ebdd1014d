/*
 * Reads the service domain, user name and password from application settings on every access.
 * These properties keep no copy of their own, so a changed setting is seen on the next read.
 */
using ERP.Domain;
using ERP.Domain.Components;

namespace CyroNor.Ellarix
{
    public class EllarixManager
    {
        public static string? Domain
        {
            get
            {
                return AppSettings.GetValue("CyroNor.Ellarix.Domain");
            }
        }

        public static string? Username
        {
            get
            {
                return AppSettings.GetValue("CyroNor.Ellarix.Username");
            }
        }

        public static string? Password
        {
            get
            {
                return AppSettings.GetValue("CyroNor.Ellarix.Password");
            }
        }
    }
}
