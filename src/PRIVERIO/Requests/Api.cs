/*
 * Static facade for calls to the remote service covering boms, carriers, customers, orders,
 * products, product transactions, suppliers and tray assembly costs. Create and delete methods
 * hand a lambda plus a CyroNorion row, tagged with a class name and sometimes a record id, to
 * _callAndParseApi. That method returns the lambda's result as object, and the caller casts it
 * back to the model type. Most read methods log in and then call the resource helper directly.
 * Every login here uses the credentials held by PRIVERIOManager, and each wrapped call opens and
 * disposes its own database context.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Data.Entity.Migrations;
using ERP.Database;
using ERP.Domain;
using System.Text.Json;
using CyroNor.PRIVERIO.Objects;
using CyroNor.PRIVERIO.Serialization.ObjectModels;
using CyroNor.PRIVERIO.Requests.Authentication;
using CyroNor.JalvovikIO.Requests;
using CyroNor.JalvovikIO;
using RestSharp;

namespace CyroNor.PRIVERIO.Requests
{
    /// <summary>
    /// Entry point for service calls; create calls go through _callAndParseApi so each outcome is
    /// stored as an CyroNorion row.
    /// </summary>
    public class Api
    {
        /// <summary>
        /// Runs the synchronous login through the logging wrapper and tags the row
        /// "PRIVERIO#Authenticate"; returns null if the call throws a JalvovikIOExceptions.
        /// </summary>
        public static async Task<Objects.Authentication.Response> AuthenticateSync()
        {
            // The wrapper logs in before invoking the lambda, and the lambda calls
            // AuthenticateSync again; the lambda's reply is what gets returned. The whole call
            // runs synchronously, so the task is already complete when it is returned.
            return (Objects.Authentication.Response)_callAndParseApiSync
            (

                new CyroNorion() { CyroNorClass = "PRIVERIO#Authenticate" },

                () => Authentication.Helper
                .AuthenticateSync(PRIVERIOManager.Username, PRIVERIOManager.Password, PRIVERIOManager.CompanyCode)
            );
        }


        #region Bom

        public static async Task<BomObjectModel> TryCreateBom(int bomId, BomObjectModel objectModel)
        {
            // A failed call comes back as null, and the cast passes that null through to the
            // caller. bomId is stored as TableRecordId so the log row points at the local record.
            return (BomObjectModel)await _callAndParseApi
            (

                    new CyroNorion() { CyroNorClass = "PRIVERIO#CreateBom", TableRecordId = bomId },

                    async () => await Boms.Helper.Create(objectModel)
                );
        }
        /// <summary>
        /// Read calls skip the wrapper: no CyroNorion row is written and any exception reaches the
        /// caller.
        /// </summary>
        public static async Task<List<BomObjectModel>> TryGetManyBoms(List<RequestFilter> requestFilters = null)
        {
            // The login runs first, so a login failure throws before the read is attempted.
            await Authentication.Helper.Authenticate(PRIVERIOManager.Username, PRIVERIOManager.Password, PRIVERIOManager.CompanyCode);
            return await Boms.Helper.GetMany(requestFilters);
        }


        #endregion
        #region Carrier

        public static async Task<List<CarrierObjectModel>> TryCreateManyCarriers(List<CarrierObjectModel> objectModel)
        {
            // Batch creates set no TableRecordId, so their rows carry only the class tag and the
            // outcome.
            return (List<CarrierObjectModel>)await _callAndParseApi
            (

                    new CyroNorion() { CyroNorClass = "PRIVERIO#CreateManyCarriers" },

                    async () => await Carriers.Helper.CreateMany(objectModel)
                );
        }

        public static async Task<List<CarrierObjectModel>> TryGetManyCarriers(List<RequestFilter> requestFilters = null)
        {
            await Authentication.Helper.Authenticate(PRIVERIOManager.Username, PRIVERIOManager.Password, PRIVERIOManager.CompanyCode);
            return await Carriers.Helper.GetMany(requestFilters);
        }

        #endregion
        #region Customer

        public static async Task<List<CustomerObjectModel>> TryCreateManyCustomers(List<CustomerObjectModel> objectModel)
        {
            return (List<CustomerObjectModel>)await _callAndParseApi
            (

                new CyroNorion() { CyroNorClass = "PRIVERIO#CreateCustomers" },

                async () => await Customers.Helper.CreateMany(objectModel)
            );
        }


        public static async Task<List<CustomerObjectModel>> TryGetManyCustomers(List<RequestFilter> requestFilters = null)
        {
            await Authentication.Helper.Authenticate(PRIVERIOManager.Username, PRIVERIOManager.Password, PRIVERIOManager.CompanyCode);
            return await Customers.Helper.GetMany(requestFilters);
        }
        /// <summary>
        /// No login call precedes this lookup, unlike the other reads here.
        /// </summary>
        public static async Task<CustomerObjectModel> TryGetCustomer(string code)
        {
            return await Customers.Helper.TryGet(code);
        }
        #endregion
        #region Order

        public static async Task<OrderObjectModel> TryCreateOrder(int orderId, OrderObjectModel objectModel)
        {
            return (OrderObjectModel)await _callAndParseApi
            (

                    new CyroNorion() { CyroNorClass = "PRIVERIO#CreateOrder", TableRecordId = orderId },

                    async () => await Orders.Helper.Create(objectModel)
                );
        }
        public static async Task<List<OrderObjectModel>> TryGetManyOrders(List<RequestFilter> requestFilters = null)
        {
            await Authentication.Helper.Authenticate(PRIVERIOManager.Username, PRIVERIOManager.Password, PRIVERIOManager.CompanyCode);
            return await Orders.Helper.GetMany(requestFilters);
        }

        #endregion
        #region Product

        public static async Task<ProductObjectModel> TryCreateProduct(
            int productId,
            ProductObjectModel objectModel)
        {
            // The same pattern as TryCreateBom: productId goes to TableRecordId, and null comes
            // back on any failure.
            return (ProductObjectModel)await _callAndParseApi
            (

                new CyroNorion() { CyroNorClass = "PRIVERIO#CreateProduct", TableRecordId = productId },

                    async () => await Products.Helper.Create(objectModel)
                );
        }
        #endregion
        #region ProductTransaction

        public static async Task<ProductTransactionObjectModel> TryCreateProductTransaction(
            int productTransactionId,
            ProductTransactionObjectModel objectModel)
        {
            return (ProductTransactionObjectModel)await _callAndParseApi
            (
                new CyroNorion() { CyroNorClass = "PRIVERIO#CreateProductTransaction", TableRecordId = productTransactionId },
                async () => await ProductTransactions.Helper.Create(objectModel)
            );
        }

        /// <summary>
        /// A failure, for which the wrapper returns null, gives false.
        /// </summary>
        public static async Task<bool> TryDeleteProductTransaction(string id)
        {
            // The lambda's bool is boxed to object, so the bool? cast unboxes it. The string id is
            // not recorded on the row.
            return (bool?)await _callAndParseApi
            (
                    new CyroNorion() { CyroNorClass = "PRIVERIO#DeleteProductTransaction" },
                    async () => await ProductTransactions.Helper.Delete(id)
            ) ?? false;
        }

        public static async Task<List<ProductTransactionObjectModel>> TryGetManyProductTransactions(
            List<RequestFilter> requestFilters = null)
        {
            await Authentication.Helper.Authenticate(PRIVERIOManager.Username, PRIVERIOManager.Password, PRIVERIOManager.CompanyCode);
            return await ProductTransactions.Helper.GetMany(requestFilters);
        }
        public static async Task<ProductTransactionObjectModel> TryGetProductTransactions(string id)
        {
            // The login precedes the single-record read, the same way it does for the list reads.
            await Authentication.Helper.Authenticate(PRIVERIOManager.Username, PRIVERIOManager.Password, PRIVERIOManager.CompanyCode);
            return await ProductTransactions.Helper.Get(id);
        }

        #endregion
        #region Supplier

        public static async Task<SupplierObjectModel> TryCreateSupplier(SupplierObjectModel objectModel)
        {
            return (SupplierObjectModel)await _callAndParseApi
            (
                new CyroNorion() { CyroNorClass = "PRIVERIO#CreateSupplier" },
                async () => await Suppliers.Helper.Create(objectModel)
            );
        }
        #endregion
        #region TrayAssemblyCost

        public static async Task<TrayAssemblyCostObjectModel> TryCreateTrayAssemblyCost(int trayAssemblyCostId, TrayAssemblyCostObjectModel objectModel)
        {
            return (TrayAssemblyCostObjectModel)await _callAndParseApi
            (

                new CyroNorion() { CyroNorClass = "PRIVERIO#CreateTrayAssemblyCost", TableRecordId = trayAssemblyCostId },

                    async () => await TrayAssemblyCosts.Helper.Create(objectModel)
                );
        }

        public static async Task<List<TrayAssemblyCostObjectModel>> TryCreateManyTrayAssemblyCost(
            List<TrayAssemblyCostObjectModel> objectModel)
        {
            return (List<TrayAssemblyCostObjectModel>)await _callAndParseApi
                (

                    new CyroNorion() { CyroNorClass = "PRIVERIO#CreateTrayAssemblyCost", TableRecordId = -1 },

                    async () => await TrayAssemblyCosts.Helper.CreateMany(objectModel)
                );
        }

        public static async Task<List<TrayAssemblyCostObjectModel>> TryGetManyTrayAssemblyCosts(List<RequestFilter> requestFilters = null)
        {
            await Authentication.Helper.Authenticate(PRIVERIOManager.Username, PRIVERIOManager.Password, PRIVERIOManager.CompanyCode);
            return await TrayAssemblyCosts.Helper.GetMany(requestFilters);
        }


        #endregion
        #region Utils

        /// <summary>
        /// Logs in, invokes api, then always adds and saves cyroNorion, whatever happened; returns
        /// null on any failure.
        /// </summary>
        private static async Task<object> _callAndParseApi(
            CyroNorion cyroNorion,
            Func<Task<object>> api,
            bool authenticate = false)
        {
            // Stays null unless api completes, and null is what the caller sees on any failure.
            object result = null;
            // The context lives until the using block ends, which is after the row has been saved
            // in finally.
            using (ErpDatabaseContainer dbContext = new ErpDatabaseContainer(
               DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
            {
                try
                {
                    // The login is inside the try, so a failed login is logged and turned into
                    // null just like a failed call.
                    await Authentication.Helper.Authenticate(PRIVERIOManager.Username, PRIVERIOManager.Password, PRIVERIOManager.CompanyCode);
                    result = await api.Invoke();

                    // On success the error text is cleared and the row is marked both read and
                    // processed.
                    cyroNorion.ErrorMessage = "";
                    cyroNorion.Read = true;
                    cyroNorion.Processed = true;
                }
                catch (PRIVERIOExceptions priverioExceptions)
                {
                    // This catch must come before the general one, which C# requires for the more
                    // specific type. Each entry becomes a title/message pair; for example, a 400
                    // reply from a helper stores [{"title":"Api Error","message":"BadRequest -
                    // <body> - <description>"}].
                    cyroNorion.ErrorMessage = JsonSerializer.Serialize(priverioExceptions.Exceptions.Select(x => new {title = x.Title, message = x.SolmelioMessage}));
                    cyroNorion.Read = true;
                    cyroNorion.Processed = false;
                }
                catch (Exception exc)
                {
                    // Any other failure is stored the same way, with its message.
                    cyroNorion.ErrorMessage = JsonSerializer.Serialize(new[] { new { title = "Error", message = exc.Message } });
                    cyroNorion.Read = true;
                    cyroNorion.Processed = false;
                }
                finally
                {
                    // This runs on success and after either catch, so each call adds one row. If
                    // SaveChanges throws, that exception escapes to the caller and no result is
                    // returned.
                    dbContext.CyroNorions.Add(cyroNorion);
                    dbContext.SaveChanges();
                }

                return result;
            }
        }

        /// <summary>
        /// Synchronous twin of _callAndParseApi; only JalvovikIOExceptions is caught, so other
        /// exceptions propagate after the row is saved.
        /// </summary>
        private static object _callAndParseApiSync(
            CyroNorion cyroNorion,
            Func<object> api,
            bool authenticate = false)
        {
            object result = null;
            using (ErpDatabaseContainer dbContext = new ErpDatabaseContainer(
               DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
            {
                try
                {
                    // The sync login is inside the try as well, but only a JalvovikIOExceptions
                    // from it is caught.
                    Authentication.Helper.AuthenticateSync(PRIVERIOManager.Username, PRIVERIOManager.Password, PRIVERIOManager.CompanyCode);
                    result = api.Invoke();

                    // On success ErrorMessage is left as the caller set it.
                    cyroNorion.Read = true;
                    cyroNorion.Processed = true;
                }
                catch (JalvovikIOExceptions jalvovikIoExceptions)
                {
                    // The error is stored in the same title/message JSON array shape as in the
                    // async wrapper.
                    cyroNorion.ErrorMessage = JsonSerializer.Serialize(jalvovikIoExceptions.Exceptions.Select(x => new {title = x.Title, message = x.SolmelioMessage}));
                    cyroNorion.Read = true;
                    cyroNorion.Processed = false;
                }
                finally
                {
                    // This also runs while an uncaught exception is leaving, so the row is saved
                    // with Read and Processed not set by this method.
                    dbContext.CyroNorions.Add(cyroNorion);
                    dbContext.SaveChanges();
                }

                return result;
            }
        }

        #endregion
    }
}
