/*
 * Static entry point for the Renmevia integration. It exposes configuration read from AppSettings
 * keys under "CyroNor.Renmevia" and forwards inbound import and purchase-order mailing to
 * InboundImport and SendPurchaseOrder. Nothing is stored in the class; each property looks its
 * setting up again on every access.
 */
using CyroNor.Renmevia.Input;
using ERP.Database;
using ERP.Domain.Components;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MailKit.Search;
using CyroNor.Renmevia.Output;

namespace CyroNor.Renmevia
{
    public class RenmeviaManager
    {
        /// <summary>
        /// Mailbox filter for delivery notes: only messages delivered in the last seven days, whose
        /// subject contains the fixed note title and whose sender contains "renmevia"; the window
        /// moves with DateTime.Today on every read.
        /// </summary>
        public static SearchQuery MailSearchQuery => SearchQuery.DeliveredAfter(DateTime.Today.AddDays(-7))
                                                    .And(SearchQuery.SubjectContains("Albaran EVBEDOR")
                                                    .And(SearchQuery.FromContains("renmevia")));

        /// <summary>
        /// Typed reads convert the stored setting to bool or int, while the untyped reads return
        /// the stored string.
        /// </summary>
        public static bool IsConnected => AppSettings.GetValue<bool>("CyroNor.Renmevia.IsConnected");
        public static string CompanyName => AppSettings.GetValue("CyroNor.Renmevia.BaseCompanyName");
        public static string CompanyCode => AppSettings.GetValue("CyroNor.Renmevia.BaseCompanyCode");
        /// <summary>
        /// Sender, SMTP server, port, user, password, the SSL flag and the tenant, client, secret,
        /// scope and grant type settings are all passed to MailSender when an order is sent.
        /// </summary>
        public static string Sender => AppSettings.GetValue("CyroNor.Renmevia.MailSettings.Sender");
        public static string SMTP => AppSettings.GetValue("CyroNor.Renmevia.MailSettings.SMTP");
        public static int Port => AppSettings.GetValue<int>("CyroNor.Renmevia.MailSettings.Port");
        public static string User => AppSettings.GetValue("CyroNor.Renmevia.MailSettings.User");
        public static string Password => AppSettings.GetValue("CyroNor.Renmevia.MailSettings.Password");
        public static bool IsSSLEnabled => AppSettings.GetValue<bool>("CyroNor.Renmevia.MailSettings.IsSSLEnabled");
        public static string POP => AppSettings.GetValue("CyroNor.Renmevia.MailSettings.POP");
        public static int PopPort => AppSettings.GetValue<int>("CyroNor.Renmevia.MailSettings.PopPort");
        public static string ClientSecret => AppSettings.GetValue<string>("CyroNor.Renmevia.MailSettings.ClientSecret");
        public static string TenantId => AppSettings.GetValue<string>("CyroNor.Renmevia.MailSettings.TenantId");
        public static string ClientId => AppSettings.GetValue<string>("CyroNor.Renmevia.MailSettings.ClientId");
        public static string Scope => AppSettings.GetValue<string>("CyroNor.Renmevia.MailSettings.Scope");
        public static string GrantType => AppSettings.GetValue<string>("CyroNor.Renmevia.MailSettings.GrantType");
        /// <summary>
        /// Body is used as the text of every purchase-order mail.
        /// </summary>
        public static string Body => AppSettings.GetValue("CyroNor.Renmevia.MailSettings.Body");

        /// <summary>
        /// Awaits the inbound import and passes back its transactions. errorAction receives a
        /// message and a flag, as InboundImport supplies them.
        /// </summary>
        public static async Task<List<ProductTransaction>> ImportInbounds(int transactionTypeId, Action<string, bool> errorAction) => await InboundImport.ImportInbounds(transactionTypeId, errorAction);

        /// <summary>
        /// Gives the same result as SendPurchaseOrder.SendEmail: the send success and the messages
        /// collected while building the XML.
        /// </summary>
        public static Tuple<bool, List<string>> SendEmail(int purchaseOrderId, List<string> recipients = null) => SendPurchaseOrder.SendEmail(purchaseOrderId, recipients);
    }
}
