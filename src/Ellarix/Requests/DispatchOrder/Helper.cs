/*
 * Builds a dispatch-order JSON body from a product transaction in the ERP database, posts it to
 * the Ellarix dispatch route and returns the parsed response. CreateOrUpdate calls _buildBody.
 * That method opens its own database context and loads the transaction with DefaultIncludes. It
 * maps the header fields, the optional destination block and one item per non-deleted row, in
 * RowNumber order. Row failures are collected and thrown together, and the response is logged
 * before the status and payload checks turn errors into EllarixExceptions.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Migrations;
using System.Linq;
using System.Threading.Tasks;
using CyroNor.Ellarix.Objects.DispatchOrder;
using CyroNor.Ellarix.Requests.Product;
using ERP.Database;
using ERP.Domain;
using ERP.Domain.Components;
using ERP.Domain.Utilities.MathExtensions;
using ERP.Domain.Utilities.String;
using RestSharp;

namespace CyroNor.Ellarix.Requests.DispatchOrder
{
    public class Helper
    {
        /// <summary>
        /// These navigation paths are loaded with the transaction in one query and cover the chains
        /// the builders read, such as destination city up to country. Each access returns a new
        /// list.
        /// </summary>
        public static List<string> DefaultIncludes { get { return new List<string> {
                    "Customer.Currency",
                    "Destination.City.Province.Region.Country",
                    "Deposit",
                    "CarriageType",
                    "PaymentMethod",
                    "Currency",
                    "Deadline",
                    "SalesAgent",
                    "ProductTransactionRows.Delivery.SalesOrderRow.Order",
                    "ProductTransactionRows.InvoiceMeasureUnit",
                    "Trip"
                };
            }
        }

        /// <summary>
        /// Posts the dispatch document; errors from building the body, including collected row
        /// errors, reach the caller as EllarixExceptions.
        /// </summary>
        public static async Task<Response> CreateOrUpdate(int productTransactionId)
        {
            RestRequest request = new RestRequest(RoutesManager.DispatchOrder, Method.Post);

            Body body;

            try
            {
                // An EllarixExceptions keeps its collected list. Any other exception is reduced to
                // its message under "Error Building Body", so this step only ever surfaces
                // EllarixExceptions.
                body = await _buildBody(productTransactionId);
            }
            catch (Exception e)
            {
                if (e is EllarixExceptions)
                {
                    throw new EllarixExceptions((e as EllarixExceptions).Exceptions);
                }
                else
                {
                    throw new EllarixExceptions("Error Building Body", e.Message);
                }
            }

            request.AddJsonBody(body);

            var client = EllarixClient.Get();
            var response = await client.ExecuteAsync<Response>(request);

            // The request is logged before the checks below, so rejected calls are recorded too.
            await client.LogRequest(request, response);

            // Only 200 and 201 count as success. A successful status can still carry result
            // "error" in the parsed data, and null Data (an empty or unparsed body) is rejected as
            // well.
            if (!(response.StatusCode == System.Net.HttpStatusCode.OK) && !(response.StatusCode == System.Net.HttpStatusCode.Created))
            {
                throw new EllarixExceptions("Api Error", $"{response.StatusCode} - {response.Content} {response.StatusDescription}");
            }
            if (response.Data != null && response.Data.result == "error")
            {
                throw new EllarixExceptions("Api Error", response.Data.message ?? "");
            }
            if (response.Data == null)
            {
                throw new EllarixExceptions("Response Data Error", $"{response.StatusCode}");
            }

            return response.Data;
        }

        private static async Task<Body> _buildBody(int id)
        {
            using (ERP.Database.ErpDatabaseContainer dbContext = new ERP.Database.ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
            {
                // If no transaction has this id, the result is null and the first dereference
                // below throws, which CreateOrUpdate reports as "Error Building Body".
                ProductTransaction productTransaction = await _getProductTransaction(dbContext, id);

                // This is the id of the transaction type with code "1n", or -1 when no such type
                // exists. suc_orig is -1 only for transactions of that type.
                int transactionTypeIdNotaCredito = dbContext.TransactionTypes.Where(x => x.Code == "1n").FirstOrDefault()?.Id ?? -1;

                // The exchange rate comes from the first non-deleted row in collection order, not
                // RowNumber order, via its delivery's sales order row. Any missing link yields
                // null.
                var productTransactionRowWithRelatedExchangeRateValue = productTransaction.ProductTransactionRows
                    .Where(x => !x.IsDeleted)
                    .FirstOrDefault()?.Delivery?.SalesOrderRow?.ExchangeRateValue;

                // DocumentNumber is split on '-', so "0003-00001234" gives pto_vta "0003" and
                // nro_doc "00001234". cd_pago uses Deadline.Code when a customer is set and
                // ExternalCode otherwise, each passed to Right with length minus two. tcambio is
                // the reciprocal of the rate, so 0.8 gives 1.25, and it is 0 when the rate is null
                // or zero. referencia falls back to "" without a trip.
                Body productTransactionRoot = new Body
                {
                    p_payload = new PPayload
                    {
                        cTipo = "V",
                        trto = 1,
                        suc_orig = productTransaction.TransactionTypeId == transactionTypeIdNotaCredito ? -1 : 1,
                        id_persona = 10,
                        ncta = productTransaction.Customer.ExternalCode,
                        fecha = productTransaction.DocumentDate.ToString("yyyy-MM-dd"),
                        pto_vta = productTransaction.DocumentNumber.Split('-')[0],
                        nro_doc = productTransaction.DocumentNumber.Split('-')[1],
                        deposito_origen = productTransaction.Deposit.ExternalCode,
                        deposito_destino = null,
                        flete_a_cargo = productTransaction.CarriageType.Code,
                        referencia = productTransaction.Trip?.DocumentNumber ?? "",
                        observaciones = "",
                        fecha_descarga = productTransaction.DocumentDate.ToString("yyyy-MM-dd"),
                        valor_declarado = 0m,
                        cta_comitente = null,
                        cd_pago = productTransaction.CustomerId != null ?
                            productTransaction.Deadline.Code.Right(productTransaction.Deadline.Code.Length - 2) :
                            productTransaction.Deadline.ExternalCode.Right(productTransaction.Deadline.ExternalCode.Length - 2),
                        vendedor = productTransaction.SalesAgent?.Code ?? "",
                        cd_bonificacion = "1",
                        tcambio = productTransactionRowWithRelatedExchangeRateValue.IsNullOrZero() ? 0m : 1 / productTransactionRowWithRelatedExchangeRateValue.Value,
                        moneda_fac = productTransaction.Customer.Currency.Code,
                        forma_envio = 2,
                        items = new(),
                        nsuc_entrega = _buildDestination(dbContext, productTransaction)
                    }
                };

                // Row errors are gathered rather than stopping at the first one, so the caller
                // gets every failing row in one exception. Exceptions of other types are not
                // caught here and abort the whole build.
                List<EllarixException> rowsExceptions = new();

                List<ProductTransactionRow> productTransactionRows = await _getProductTransactionRows(dbContext, productTransaction);

                foreach (ProductTransactionRow productTransactionRow in productTransactionRows)
                {
                    try
                    {
                        // A failing row is left out of items, but any failure ends in the throw
                        // below, so a partial body is never returned.
                        Item productTransactionRowBody = await _buildRowBody(productTransactionRow, dbContext);

                        productTransactionRoot.p_payload.items.Add(productTransactionRowBody);
                    }
                    catch (EllarixExceptions e)
                    {
                        rowsExceptions.AddRange(e.Exceptions);
                    }
                }
                if (rowsExceptions.Any())
                {
                    throw new EllarixExceptions(rowsExceptions);
                }

                return productTransactionRoot;
            }
        }

        /// <summary>
        /// Returns null when the transaction has no destination. Country falls back to "AR" if
        /// province, region or country is missing, while City itself is read directly. Phone and
        /// email come from the customer.
        /// </summary>
        private static nsuc_entrega _buildDestination(ErpDatabaseContainer dbContext, ProductTransaction productTransaction)
        {
            if (productTransaction.Destination == null)
            {
                return null;
            }

            return new nsuc_entrega
            {
                nsuc = productTransaction.Destination.ExternalCode,
                nombre = productTransaction.Destination.Name1,
                direccion = productTransaction.Destination.Address,
                pais = productTransaction.Destination.City.Province?.Region?.Country?.Code ?? "AR",
                cp = productTransaction.Destination.City.Code,
                telef1 = productTransaction.Customer.PhoneNumber,
                email = productTransaction.Customer.Email
            };
        }

        private static async Task<ProductTransaction> _getProductTransaction(ErpDatabaseContainer dbContext, int id)
        {
            IQueryable<ProductTransaction> query = dbContext.ProductTransactions.Where(x => x.Id == id);

            foreach (string include in DefaultIncludes)
            {
                query = query.Include(include);
            }

            return await query.Where(x => x.Id == id).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Works on the rows already loaded with the transaction, skipping deleted ones and sorting
        /// by RowNumber. Nothing is awaited, so it completes synchronously.
        /// </summary>
        private static async Task<List<ProductTransactionRow>> _getProductTransactionRows(ErpDatabaseContainer dbContext, ProductTransaction productTransaction)
        {
            return productTransaction.ProductTransactionRows
               .Where(x => !x.IsDeleted)
               .OrderBy(x => x.RowNumber)
               .ToList();
        }

        private static async Task<Item> _buildRowBody(ProductTransactionRow productTransactionRow, ERP.Database.ErpDatabaseContainer dbContext)
        {
            // The article code comes from Api.CreateOrUpdateProduct, awaited once per row, so
            // repeated products are sent once per row. A null quantity or unit price becomes 0.
            // The price currency is the transaction's, whereas the header's moneda_fac is the
            // customer's.
            string productExternalCode = await Api.CreateOrUpdateProduct(productTransactionRow.ProductId);

            return new Item
            {
                rg = productTransactionRow.RowNumber,
                cod_artic = productExternalCode,
                nom_art = productTransactionRow.Description1,
                cod_um = productTransactionRow.InvoiceMeasureUnit.ExternalCode,
                nom_um = productTransactionRow.InvoiceMeasureUnit.Description,
                cantidad = productTransactionRow.InvoiceQuantity.GetValueOrDefault(),
                observaciones = _getCustomerReference(productTransactionRow.Delivery),
                pbon_l = 0m,
                precio_ut = productTransactionRow.InvoiceValuePerUnit.GetValueOrDefault(),
                moneda_precio = productTransactionRow.ProductTransaction.Currency.Code,
                ajuste = 0
            };
        }

        private static string _getCustomerReference(Delivery delivery)
        {
            // The first non-null reference wins: delivery, then its sales order row, then the
            // order; later parts are appended, e.g. "PO12 / 3 - 05/02/2024 / C7". A row without a
            // delivery has no reference.
            if (delivery == null)
            {
                return null;
            }
            string customerReference = delivery.CustomerReference ?? delivery.SalesOrderRow?.CustomerReference ?? delivery.SalesOrderRow?.Order.CustomerReference;

            int? customerReferenceRow = delivery.CustomerReferenceRow ?? delivery.SalesOrderRow?.CustomerReferenceRow;
            if (customerReferenceRow != null)
            {
                // When no reference text was found, concatenation treats null as empty, so the
                // result starts with the separator, e.g. " / 3".
                customerReference += " / " + customerReferenceRow;
            }

            DateTime? customerReferenceDate = delivery.CustomerReferenceDate ?? delivery.SalesOrderRow?.CustomerReferenceDate;
            if (customerReferenceDate != null)
            {
                customerReference += string.Format(" - {0:dd/MM/yyyy}", customerReferenceDate);
            }

            // An empty call-off reference is skipped just like a null one.
            if (delivery.CallOffReference != null && delivery.CallOffReference != "")
            {
                customerReference += " / " + delivery.CallOffReference;
            }

            return customerReference;
        }
    }
}
