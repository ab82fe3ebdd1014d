/*
 * Connects the ERP to the external service: it logs in, pushes products and dispatch orders, and
 * pulls customers or suppliers into the ERP database. Dispatch orders are sent only for
 * transactions that have no invoice number yet. The number the service returns is written back to
 * the transaction together with an accounted state. Imports fetch one list chosen by the request
 * name and then import it item by item. Each item gets its own save, so one bad item is recorded
 * as an error row and does not stop the others.
 */
using CyroNor.Ellarix.Requests;
using ERP.Database;
using ERP.Domain;
using ERP.Domain.Components;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace CyroNor.Ellarix
{
    public class Api
    {
        #region Auth

        /// <summary>
        /// Empty arguments fall back to the configured credentials. Success needs both a reply and
        /// a token already held by EllarixClient, so the token must be stored before this check.
        /// Any other outcome throws, so a null is never returned.
        /// </summary>
        public static async Task<string?> Authenticate(string userName = "", string password = "")
        {
            // IsNullOrEmpty also sends a null argument to the configured value, not only an empty
            // string.
            if (string.IsNullOrEmpty(userName))
            {
                userName = EllarixManager.Username;
            }
            if (string.IsNullOrEmpty(password))
            {
                password = EllarixManager.Password;
            }

            Objects.Authentication.Response? authResponse = await Requests.Authentication.Helper.Authenticate(Requests.Authentication.Helper.BuildBody(userName, password));

            // A non-null reply is not enough on its own. If no token has been stored, the call
            // still ends in the exception below.
            if (authResponse != null && EllarixClient.IsAuthenticated)
            {
                return authResponse.token;
            }
            else
            {
                throw new EllarixException("AuthenticationError", "Failed To Login");
            }
        }

        #endregion Auth

        #region PRODUCT

        /// <summary>
        /// Returns the reply's cod_artic, or null when the helper gives no reply.
        /// </summary>
        public static async Task<string?> CreateOrUpdateProduct(int productId)
        {
            Objects.Product.Response? resp = await Requests.Product.Helper.CreateOrUpdate(productId);
            return resp?.cod_artic;
        }

        #endregion PRODUCT

        #region INVOICE/REMISSION

        /// <summary>
        /// Opens its own context and loads the transaction with FirstAsync, so an unknown id throws
        /// instead of returning null. Null is returned when the transaction already has an invoice
        /// number or when the helper gives no reply.
        /// </summary>
        public static async Task<string?> CreateOrUpdateDispatchOrder(int productTransactionId)
        {
            using (var dbContext = new ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
            {
                //verificar si ya tiene factura
                ProductTransaction productTransaction = await dbContext.ProductTransactions.Where(x => x.Id == productTransactionId).FirstAsync();
                // The invoice check guards against sending the same transaction twice. A
                // transaction whose InvoiceNumber is set skips the request entirely.
                if (string.IsNullOrEmpty(productTransaction.InvoiceNumber))
                {
                    Objects.DispatchOrder.Response? resp = await Requests.DispatchOrder.Helper.CreateOrUpdate(productTransactionId);
                    if (resp != null)
                    {
                        // The reply's nrtoint is kept as text in ExternalDocumentNumber. That same
                        // text is what the caller gets back.
                        productTransaction.ExternalDocumentNumber = resp.nrtoint.ToString();
                        // The accounted state id comes from settings, so the transaction's state
                        // follows whatever id is configured there.
                        productTransaction.StateId = AppSettings.GetValue<int>("Advanced.ComboBoxItemsIds.ProductTransactionStates:Accounted");
                        // A result of -1 from the save is raised as an EllarixExceptions naming
                        // both the external number and the document number.
                        if (await dbContext.SaveChangesAsync() == -1)
                        {
                            throw new EllarixExceptions("Save Error", "Cannot save " + productTransaction.ExternalDocumentNumber + " invoice number on " + productTransaction.DocumentNumber);
                        }
                        return productTransaction.ExternalDocumentNumber;
                    }
                }
                return null;
            }
        }

        #endregion INVOICE/REMISSION

        #region RECEPTION

        /// <summary>
        /// Maps the request name to a fetch helper. Only "Customers" and "Suppliers" are handled;
        /// any other name yields null, which GetEntities reports as "No results found".
        /// </summary>
        private static async Task<Objects.Response?> _getResponse(CyroNorion cyroNorion)
        {
            switch (cyroNorion.RequestName)
            {
                case "Customers":
                    return await Requests.Customers.Helper.GetCustomers(cyroNorion);
                case "Suppliers":
                    return await Requests.Suppliers.Helper.GetSuppliers(cyroNorion);
            }
            return null;
        }

        /// <summary>
        /// Returns the imported record id and a message. For an unknown request name it stays at
        /// (0, ""), which GetEntities treats as a failed item.
        /// </summary>
        private static async Task<(int, string)> _getId(CyroNorion cyroNorion, ErpDatabaseContainer dbContext, Objects.item item)
        {
            (int, string) tableRecord = (0, string.Empty);
            switch (cyroNorion.RequestName)
            {
                case "Customers":
                    tableRecord = await Requests.Customers.Helper.ImportCustomer(dbContext, item);
                    break;

                case "Suppliers":
                    tableRecord = await Requests.Suppliers.Helper.ImportSupplier(dbContext, item);
                    break;
            }
            return tableRecord;
        }

        /// <summary>
        /// Imports every fetched entity and records one CyroNorion row per item, whether it
        /// succeeds or fails. Fetch errors come back as the message text; an empty string means the
        /// import ran.
        /// </summary>
        public static async Task<string> GetEntities(CyroNorion cyroNorion)
        {
            Objects.Response? response = null;
            try
            {
                response = await _getResponse(cyroNorion);
                // A null reply and a reply with total 0 both go to the same message. The catch
                // below also turns any exception from the helpers into returned text.
                if (response == null || response.total == 0)
                {
                    throw new Exception("No results found/ error in request");
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            using (var dbContext = new ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
            {
                List<EllarixException> rowsExceptions = new();
                int toCheck = 0;
                // A numeric ImportCode other than "-1" restricts the import to one account. For
                // example, "1234" gives toCheck 1234, and then only items whose cuenta.ncta is
                // 1234 pass. "0", "-1", blank or non-numeric codes leave toCheck at 0, which
                // imports every item.
                if (!string.IsNullOrWhiteSpace(cyroNorion.ImportCode) && cyroNorion.ImportCode != "-1" && int.TryParse(cyroNorion.ImportCode, out int account))
                {
                    toCheck = account;
                }
                foreach (var item in response.items.Where(
                    x =>
                    {
                        if (toCheck != 0)
                        {
                            return x.cuenta.ncta == toCheck;
                        }
                        return true;
                    }
                    ))
                {
                    try
                    {
                        (int tableRecordId, string message) = await _getId(cyroNorion, dbContext, item);
                        // Id 0 means the import helper did not produce a record. Its message is
                        // carried into the error row through the catch.
                        if (tableRecordId == 0)
                        {
                            throw new Exception("ERROR IN IMPORT ITEM: " + message);
                        }


                        // With no filter, each imported item gets a new CyroNorion row keyed by
                        // its account number. With a filter, the passed record is pointed at the
                        // imported id instead. Saving per item keeps earlier successes even if a
                        // later item fails.
                        if (toCheck == 0)
                        {
                            dbContext.CyroNorions.Add(
                                new CyroNorion
                                {
                                    ApplicantUserId = 1,
                                    CyroNorClass = cyroNorion.CyroNorClass,
                                    TableRecordId = tableRecordId,
                                    Read = true,
                                    Processed = true,
                                    ErrorMessage = string.Empty,
                                    ImportCode = item.cuenta.ncta.ToString()
                                }
                                );
                            await dbContext.SaveChangesAsync();
                        }
                        else
                        {
                            cyroNorion.TableRecordId = tableRecordId;
                            await dbContext.SaveChangesAsync();
                        }
                    }
                    catch (Exception e)
                    {
                        // An EllarixExceptions contributes all of its entries. Any other exception
                        // becomes one entry titled "Error on creating/updating".
                        if (e is EllarixExceptions)
                        {
                            rowsExceptions.AddRange(((EllarixExceptions)e).Exceptions);
                        }
                        else
                        {
                            rowsExceptions.AddRange(new EllarixExceptions("Error on creating/updating", e.Message).Exceptions);
                        }

                        // The failed item's unsaved changes are dropped, so that the error row can be saved.
                        foreach (var entry in dbContext.ChangeTracker.Entries().Where(x => x.State != EntityState.Unchanged).ToList())
                        {
                            // Detaching stops the context from tracking anything still pending, so
                            // the next save writes only the error row.
                            entry.State = EntityState.Detached;
                        }

                        //create cyronorion event on error
                        dbContext.CyroNorions.Add(
                            new CyroNorion
                            {
                                ApplicantUserId = 1,
                                CyroNorClass = cyroNorion.CyroNorClass,
                                TableRecordId = -1,
                                Read = true,
                                Processed = true,
                                ImportCode = item.cuenta.ncta.ToString(),
                                ErrorMessage = JsonSerializer.Serialize(
                                    rowsExceptions.Select(x => new { ImportCode = item.cuenta.ncta.ToString(), x.Title, x.SolmelioMessage })
                                )
                            }
                            );
                        // The error row uses TableRecordId -1 and holds the serialized entries for
                        // this item. If this save throws, the exception leaves GetEntities, unlike
                        // fetch errors.
                        await dbContext.SaveChangesAsync();
                        // Clearing keeps each error row limited to the current item's entries.
                        rowsExceptions.Clear();
                    }
                }
            }
            // An empty string is returned even when some items failed. Those failures show up only
            // as the error rows saved above.
            return string.Empty;
        }

        #endregion RECEPTION
    }
}
