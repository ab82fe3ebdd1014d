/*
 * Static entry points that connect the local ERP database with the remote service. Each method
 * either forwards straight to a request helper, or opens its own ErpDatabaseContainer, loads an
 * entity by id and calls the helper with that entity's code or id. The dispatch-order and invoice
 * methods post a document once, then write the returned number, dates and an accounted state back
 * onto the local row and save it. If asked, they then run the standard sales cost steps in a fixed
 * order: set locally, then send. Authenticate reports success only when SapClient.IsAuthenticated
 * is true after the helper returns.
 */
using CyroNor.ApiSAP.Objects.Authentication;
using System;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using RestSharp;
using CyroNor.ApiSAP.Requests;
using ERP.Database;
using ERP.Domain;
using ERP.Domain.Components;
using Newtonsoft.Json.Linq;

namespace CyroNor.ApiSAP
{
    public class Api
    {
        /// <summary>
        /// Authenticate User
        /// </summary>
        public static async System.Threading.Tasks.Task<string> Authenticate(string companyDb = "", string userName = "", string password = "")
        {
            // Each null or empty argument falls back on its own to its configured SapManager
            // value. A caller can therefore override one of the three, for example a different
            // userName, and keep the configured database and password.
            if (string.IsNullOrEmpty(companyDb))
            {
                companyDb = SapManager.CompanyDb;
            }
            if (string.IsNullOrEmpty(userName))
            {
                userName = SapManager.Username;
            }
            if (string.IsNullOrEmpty(password))
            {
                password = SapManager.Password;
            }

            var response = await Requests.Authentication.Helper.Authenticate(
                Requests.Authentication.Helper.BuildBody(
                    companyDb,
                    userName,
                    password
                )
            );

            // Success needs both a non-null response and a token held by SapClient; a response
            // with no stored token still ends in the exception below. The returned text is
            // prefixed and is not the bare session id.
            if (response != null && SapClient.IsAuthenticated)
            {
                return "SessionId: " + response.SessionId;
            }
            throw new SapException("AuthenticationError", "Failed To Login");
        }

        /// <summary>
        /// Get Customer
        /// </summary>
        public static async Task<string> GetCustomer(int customerId)
        {
            using (var dbContext = new ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
            {
                // FirstAsync throws when no customer has this id, so an unknown id surfaces as an
                // exception rather than as a null result.
                var customer = await dbContext.Customers.Where(x => x.Id == customerId).FirstAsync();
                var response = await Requests.Customer.Helper.Get(customer.Code, null);
                // Only the first element of the returned value array is read, and an empty array
                // throws.
                return response.value[0].CardCode;
            }
        }

        /// <summary>
        /// Get Customers
        /// </summary>
        public static async Task<int> GetCustomers()
        {
            using (var dbContext = new ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
            {
                // Passing null for both filters asks the helper for the full list. Only the length
                // of that list is returned, and the context opened above is not queried.
                var response = await Requests.Customer.Helper.Get(null, null);
                return response.value.Length;
            }
        }

        /// <summary>
        /// Get Supplier
        /// </summary>
        public static async Task<string> GetSupplier(int supplierId)
        {
            using (var dbContext = new ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
            {
                // Same lookup as GetCustomer: an unknown supplier id makes FirstAsync throw before
                // any request is sent.
                var supplier = await dbContext.Suppliers.Where(x => x.Id == supplierId).FirstAsync();
                var response = await Requests.Supplier.Helper.Get(supplier.Code, null);
                return response.value[0].CardCode;
            }
        }

        /// <summary>
        /// Get Suppliers
        /// </summary>
        public static async Task<int> GetSuppliers()
        {
            using (var dbContext = new ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
            {
                var response = await Requests.Supplier.Helper.Get(null, null);
                return response.value.Length;
            }
        }

        /// <summary>
        ///  Store Customer Risk Infos To Database
        /// </summary>
        public static async Task<bool> StoreCustomerRiskInfos(int customerId, DateTime atDate)
        {
            using (var dbContext = new ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
            {
                // Unlike GetCustomer, FirstOrDefaultAsync lets an unknown id through, and the
                // helper then receives a null code via customer?.Code.
                var customer = await dbContext.Customers.Where(x => x.Id == customerId).FirstOrDefaultAsync();

                return await Requests.Customer.Helper.GetAndStoreRiskInfos(customer?.Code, atDate);
            }
        }

        /// <summary>
        ///  Store Bulk Customer Risk Infos To Database
        /// </summary>
        public static async Task<bool> StoreBulkCustomerRiskInfos(DateTime atDate)
        {
            // No local lookup is made here; only the date is handed to the bulk helper.
            return await Requests.Customer.Helper.GetAndStoreBulkRiskInfos(atDate);
        }

        /// <summary>
        /// Create Or Update Product
        /// </summary>
        public static async Task<bool> CreateOrUpdateProduct(int productId)
        {
            var response = await Requests.Product.Helper.CreateOrUpdate(productId);
            // Success means only that the response carries no error object; a null response throws
            // here instead of returning false.
            return response.error == null;
        }

        /// <summary>
        /// Create Or Update Dispatch Order
        /// </summary>
        public static async Task<bool> CreateOrUpdateDispatchOrder(int productTransactionId, bool performStandardSalesCostOperations)
        {
            using (var dbContext = new ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
            {
                var productTransaction = await dbContext.ProductTransactions.Where(x => x.Id == productTransactionId).FirstAsync();

                // An empty invoice number is what keeps the order from being posted twice. Once a
                // number is stored, later calls skip the request and only run the optional cost
                // steps.
                if (string.IsNullOrEmpty(productTransaction.InvoiceNumber))
                {
                    var response = await Requests.DispatchOrder.Helper.CreateOrUpdate(productTransactionId);
                    if (response == null)
                    {
                        throw new SapExceptions("Request Error", "No Response");
                    }
                    if (response.error != null)
                    {
                        throw new SapExceptions("SAP Error", response.error.message.value);
                    }
                    // DocNum becomes the local invoice number. The dates go through DateTime.Parse
                    // under the current culture, so a date string in an unexpected format throws
                    // before anything is saved.
                    productTransaction.InvoiceNumber = response.DocNum.ToString();
                    productTransaction.InvoiceDate = DateTime.Parse(response.DocDate);
                    productTransaction.PaymentDate = DateTime.Parse(response.DocDueDate);
                    // The state id comes from configuration, so marking the row accounted depends
                    // on that setting being present.
                    productTransaction.StateId = AppSettings.GetValue<int>("Advanced.ComboBoxItemsIds.ProductTransactionStates:Accounted");

                    // The save happens inside this context, which is disposed before the cost
                    // steps open their own contexts.
                    var affectedRows = await dbContext.SaveChangesAsync();

                    if (affectedRows == -1)
                    {
                        throw new SapExceptions("Save Error", $"Cannot save {productTransaction.InvoiceNumber} invoice number on {productTransaction.DocumentNumber}");
                    }
                }
            }
            // The cost steps run after the context is closed, and they run even when the number
            // already existed. False tells both calls that the id is a product transaction, and
            // the send is never a revert here.
            if (performStandardSalesCostOperations)
            {
                await SetStandardSalesCostPerUnit(productTransactionId, false);
                await SendStandardSalesCostPerUnit(productTransactionId, false, false);
            }
            return true;
        }

        /// <summary>
        /// Create Or Update Invoice
        /// </summary>
        public static async Task<bool> CreateOrUpdateInvoice(int invoiceId, bool performStandardSalesCostOperations)
        {
            using (var dbContext = new ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
            {
                var invoice = await dbContext.Invoices.Where(x => x.Id == invoiceId).FirstAsync();

                // FiscalNumber guards against reposting in the same way InvoiceNumber does for
                // dispatch orders.
                if (string.IsNullOrEmpty(invoice.FiscalNumber))
                {
                    var response = await Requests.Invoice.Helper.CreateOrUpdate(invoiceId);
                    if (response == null)
                    {
                        throw new SapExceptions("Request Error", "No Response");
                    }
                    if (response.error != null)
                    {
                        throw new SapExceptions("SAP Error", response.error.message.value);
                    }
                    invoice.FiscalNumber = response.DocNum.ToString();
                    // PaymentDate and ExpirationDate both take the due date, and DocDate is not
                    // copied for invoices.
                    invoice.PaymentDate = DateTime.Parse(response.DocDueDate);
                    invoice.ExpirationDate = DateTime.Parse(response.DocDueDate);
                    invoice.StateId = AppSettings.GetValue<int>("Advanced.ComboBoxItemsIds.ProductTransactionStates:Accounted");

                    var affectedRows = await dbContext.SaveChangesAsync();

                    if (affectedRows == -1)
                    {
                        throw new SapExceptions("Save Error", $"Cannot save {invoice.FiscalNumber} fiscal number on {invoice.DocumentNumber}");
                    }
                }
            }
            if (performStandardSalesCostOperations)
            {
                // True marks the id as an invoice id for both cost calls.
                await SetStandardSalesCostPerUnit(invoiceId, true);
                await SendStandardSalesCostPerUnit(invoiceId, true, false);
            }
            return true;
        }

        /// <summary>
        /// Create Or Update Credit Note
        /// </summary>
        public static async Task<bool> CreateOrUpdateCreditNote(int productTransactionId)
        {
            var response = await Requests.CreditNote.Helper.CreateOrUpdate(productTransactionId);
            // Same rule as for products: no error object means true, and a null response throws.
            return response.error == null;
        }

        /// <summary>
        ///  Store Credit Notes To Database
        /// </summary>
        public static async Task<bool> StoreCreditNotes(DateTime fromDate, DateTime toDate)
        {
            return await Requests.CreditNote.Helper.TryGetAndStore(fromDate, toDate);
        }

        /// <summary>
        /// BaseHelper changes tracked entities in a fresh context, which is then saved. The result
        /// is true only when exactly one row was written, so zero or several changed rows give
        /// false without an exception.
        /// </summary>
        public static async Task<bool> SetStandardSalesCostPerUnit(int id, bool isInvoice)
        {
            using (var dbContext = new ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
            {
                await BaseHelper.SetStandardSalesCostPerUnit(dbContext, id, isInvoice);
                return await dbContext.SaveChangesAsync() == 1;
            }
        }


        /// <summary>
        /// Same pattern for a production order row: true only when exactly one row is saved.
        /// </summary>
        public static async Task<bool> SetProductionOrderRowStandardCostPerUnit(int id)
        {
            using (var dbContext = new ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
            {
                await BaseHelper.SetProductionOrderRowStandardCostPerUnit(dbContext, id);
                return await dbContext.SaveChangesAsync() == 1;
            }
        }

        /// <summary>
        /// Unlike the Set methods, this one reports failure by throwing, so any value it returns is
        /// true. isRevert is passed to the helper unchanged.
        /// </summary>
        public static async Task<bool> SendStandardSalesCostPerUnit(int id, bool isInvoice, bool isRevert)
        {
            var response = await Requests.StandardSalesCostPerUnit.Helper.CreateOrUpdate(id, isInvoice, isRevert);
            if (response == null)
            {
                throw new SapExceptions("Request StandardSalesCost Error", "No Response");
            }
            if (response.error != null)
            {
                throw new SapExceptions("SAP Error", response.error.message.value);
            }

            return true;
        }

    }
}
