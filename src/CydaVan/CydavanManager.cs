/*
 * Exposes the integration's settings as static properties that read AppSettings on every access,
 * along with the mail search filter. It forwards inbound import to InboundImport and purchase
 * order mailing to SendPurchaseOrder. No value is cached, so a changed setting takes effect on the
 * next read.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using MailKit.Search;
using System;

using ERP.Database;
using ERP.Domain.Components;
using CyroNor.CydaVan.Input;
using CyroNor.CydaVan.Output;




namespace CyroNor.Cydavan
{
    public class CydavanManager
    {
        /// <summary>
        /// Rolling seven-day window from local midnight. All three conditions must hold; "cydavan"
        /// is matched against the From header as a substring. Mail older than the window is never
        /// picked up, and mail inside it is fetched on every run.
        /// </summary>
        public static SearchQuery MailSearchQuery => SearchQuery.DeliveredAfter(DateTime.Today.AddDays(-7)).And(SearchQuery.SubjectContains("XML").And(SearchQuery.FromContains("cydavan")));

        public static bool IsConnected => AppSettings.GetValue<bool>("CyroNor.CydaVan.IsConnected");

        public static string CompanyName => AppSettings.GetValue("CyroNor.CydaVan.BaseCompanyName");

        public static string CompanyCode => AppSettings.GetValue("CyroNor.CydaVan.BaseCompanyCode");

        /// <summary>
        /// Sender and Password also serve as the mailbox login for the inbound import. That import
        /// returns null without contacting the mailbox when either one is empty.
        /// </summary>
        public static string Sender => AppSettings.GetValue("CyroNor.CydaVan.MailSettings.Sender");

        public static string SMTP => AppSettings.GetValue("CyroNor.CydaVan.MailSettings.SMTP");

        public static int Port => AppSettings.GetValue<int>("CyroNor.CydaVan.MailSettings.Port");

        public static string User => AppSettings.GetValue("CyroNor.CydaVan.MailSettings.User");

        public static string Password => AppSettings.GetValue("CyroNor.CydaVan.MailSettings.Password");

        public static bool IsSSLEnabled => AppSettings.GetValue<bool>("CyroNor.CydaVan.MailSettings.IsSSLEnabled");

        /// <summary>
        /// POP and PopPort give the host and port that InboundImport passes to MailRepository for
        /// downloading; SMTP and Port are not read by the import.
        /// </summary>
        public static string POP => AppSettings.GetValue("CyroNor.CydaVan.MailSettings.POP");

        public static int PopPort => AppSettings.GetValue<int>("CyroNor.CydaVan.MailSettings.PopPort");

        /// <summary>
        /// ClientSecret, TenantId, ClientId, Scope and GrantType are passed unchanged to
        /// MailRepository together with the mailbox login.
        /// </summary>
        public static string ClientSecret => AppSettings.GetValue<string>("CyroNor.CydaVan.MailSettings.ClientSecret");

        public static string TenantId => AppSettings.GetValue<string>("CyroNor.CydaVan.MailSettings.TenantId");

        public static string ClientId => AppSettings.GetValue<string>("CyroNor.CydaVan.MailSettings.ClientId");
        public static string Scope => AppSettings.GetValue<string>("CyroNor.CydaVan.MailSettings.Scope");
        public static string GrantType => AppSettings.GetValue<string>("CyroNor.CydaVan.MailSettings.GrantType");

        public static string Body => AppSettings.GetValue("CyroNor.CydaVan.MailSettings.Body");

        /// <summary>
        /// Returns the unsaved transactions built from matching mail attachments, or null when the
        /// mailbox login is missing; errorAction receives each problem message.
        /// </summary>
        public static async Task<List<ProductTransaction>> ImportInbounds(int transactionTypeId, Action<string, bool> errorAction)
        {
            return await InboundImport.ImportInbounds(transactionTypeId, errorAction);
        }

        public static Tuple<bool, List<string>> SendEmail(int purchaseOrderId, List<string> recipients = null)
        {
            return SendPurchaseOrder.SendEmail(purchaseOrderId, recipients);
        }
    }
}
