/*
 * Builds the service's endpoint addresses as static read-only properties that are recomputed on
 * each access. Each resource route is Domain plus a path. Helpers then append an operation suffix
 * or an id.
 */
namespace CyroNor.PRIVERIO.Requests
{
    public class RoutesManager
    {
        private static string _protocol { get { return @"https://"; } }
        public static string Domain { get { return _protocol + "masterdata.service.example"; } }
        /// <summary>
        /// These are suffixes, not full routes: they are appended to a resource route, so
        /// CreateMany posts to Domain followed by /trayassemblycosts/addmany.
        /// </summary>
        public static string AddMany { get { return @"/addmany"; } }
        public static string DeleteMany { get { return @"/deletemany"; } }
        public static string UpdateMany { get { return @"/updatemany"; } }
        public static string Truncate { get { return @"/truncate"; } }
        /// <summary>
        /// The login route sits under Domain like the resource routes.
        /// </summary>
        public static string Login { get { return Domain + "/auth/login"; } }
        public static string Customers { get { return Domain + "/customers"; } }
        public static string TrayAssemblyCosts { get { return Domain + "/trayassemblycosts"; } }
        public static string Carriers { get { return Domain + "/carriers"; } }
        public static string Suppliers { get { return Domain + "/suppliers"; } }
        public static string Products { get { return Domain + "/products"; } }
        public static string Boms { get { return Domain + "/boms"; } }
        public static string Orders { get { return Domain + "/orders"; } }
        public static string ProductTransactions { get { return Domain + "/producttransactions"; } }
        public static string ProductTransactionRows { get { return Domain + "/producttransactionrows"; } }
        public RoutesManager() {}
    }
}
