/*
 * Imports customers from the Ellarix account listing into the ERP database. GetCustomers builds a
 * "clientes" query and passes it to BaseHelper.GetEntities. When an import code is given, the
 * query is narrowed to that customer's name. Any failure is rethrown with an "Error Api: " prefix.
 * ImportCustomer then upserts one listed item into Customers, keyed by account number. It resolves
 * each lookup by code, name or description, falls back to default rows, and saves at once.
 */
using System.Linq;
using System.Threading.Tasks;
using CyroNor.Ellarix.Objects;
using ERP.Database;
using ERP.Domain.Components;
using ERP.Domain.DatabaseContextManager;
using ERP.Domain.Utilities.String;
using System;

namespace CyroNor.Ellarix.Requests.Customers
{
    public class Helper
    {
        public static async Task<Response> GetCustomers(CyroNorion cyroNorion)
        {
            try
            {
                // A null body means the import code matched no existing customer.
                var body = await _buildBody(cyroNorion.ImportCode);
                if (body == null)
                {
                    // The catch below rewraps this exception, so callers see "Error Api: customer
                    // not found".
                    throw new Exception("customer not found");
                }

                return await BaseHelper.GetEntities(cyroNorion, body);
            }
            catch (Exception ex)
            {
                // Only the message is kept; the original exception and its stack trace are not
                // attached.
                throw new Exception("Error Api: " + ex.Message);
            }
        }

        private static async Task<Body> _buildBody(string importCode)
        {
            // Opens its own context on the selected connection, which is disposed when the method
            // returns.
            using var db = new ErpDatabaseContainer(ConnectionStringsManager.SelectedConnectionString);

            Customer customer = null;
            p_filtros filter = null;
            // An empty, whitespace or "-1" import code skips the lookup and leaves filter null, so
            // the body carries no filters.
            if(!string.IsNullOrWhiteSpace(importCode) && importCode != "-1")
            {
                 // Only non-deleted rows match; if several share the Code, the first returned is
                 // used.
                 customer = db.Customers.Where(x => !x.IsDeleted && x.Code == importCode)
               .FirstOrDefault();

                if (customer == null)
                {
                    return null;
                }

                // Filters by the customer's Name1 as razon_soc, not by its code, so the listing is
                // matched by name.
                filter = new p_filtros()
                {
                    razon_soc = customer.Name1,
                };
            }
            

            return new Body()
            {
                p_tipo = "clientes",
                p_filtros = filter,
            };
        }

        public static async Task<(int, string)> ImportCustomer(ErpDatabaseContainer dbContext, item item)
        {
            var resultMessage = string.Empty;

            if (item.cliente == null)
            {
                resultMessage = "Missing customer infos";
                return (0, resultMessage);
            }

            // The account number becomes both Code and ExternalCode; for example, ncta 1523 gives
            // Code "1523". A non-deleted customer with that code is updated; otherwise a new one
            // is created.
            var code = item.cuenta.ncta.ToString();

            var customer = dbContext.Customers
                .Where(x => !x.IsDeleted && x.Code == code)
                .FirstOrDefault();

            if (customer == null)
            {
                customer = new Customer();
            }

            customer.Code = code;
            customer.ExternalCode = code;
            customer.Name1 = item.cuenta.razon_soc;
            customer.Name3 = item.cuenta.nfantasia;
            customer.Address = item.cuenta.calle;
            // FirstOrDefault on an int projection yields 0 when no city has this postal code. That
            // 0 triggers the name lookup below, and if that also misses, CityId stays 0.
            customer.CityId = dbContext.Cities.Where(x => !x.IsDeleted && x.Code == item.cuenta.cp).Select(x => x.Id).FirstOrDefault();
            if (customer.CityId == 0)
            {
                customer.CityId = dbContext.Cities.Where(x => !x.IsDeleted && x.Name == item.cuenta.localidad).Select(x => x.Id).FirstOrDefault();
            }
            customer.PhoneNumber = StringExtensions.Truncate(item.cuenta.telefono, 20);
            customer.Email = item.cuenta.email;
            customer.FaxNumber = item.cuenta.fax;
            customer.FiscalCode = item.cuenta.ndoc;
            customer.CreditLimit = item.cliente.limite_credito;
            if (item.cuenta.nom_tdoc == "CUIT")
            {
                // This runs only for CUIT; any other document type leaves an existing
                // DocumentTypeId unchanged.
                customer.DocumentTypeId = dbContext.ComboBoxItems.Where(x => !x.IsDeleted && x.NameResourceKey == "CUIT").Select(x => x.Id).FirstOrDefault();
            }
            //Iva type
            var vatTypeDescription = item.cuenta.nom_cdfiscal;
            // The checks run in order and are case-sensitive, so a description containing both
            // EXPORTACION and INSCRIPTO maps to Exportacion. Anything that matches none of them
            // gets the customer-default payment method.
            if (vatTypeDescription.Contains("EXPORTACION"))
            {
                customer.PaymentMethodId = dbContext.PaymentMethods.Where(x => !x.IsDeleted && x.Description.Contains("Exportacion")).Select(x => x.Id).FirstOrDefault();
            } else if (vatTypeDescription.Contains("INSCRIPTO"))
            {
                customer.PaymentMethodId = dbContext.PaymentMethods.Where(x => !x.IsDeleted && x.Description.Contains("Local")).Select(x => x.Id).FirstOrDefault();
            } else if (vatTypeDescription.Contains("IMPORTACION"))
            {
                customer.PaymentMethodId = dbContext.PaymentMethods.Where(x => !x.IsDeleted && x.Description.Contains("Importacion")).Select(x => x.Id).FirstOrDefault();
            } else
            {
                customer.PaymentMethodId = dbContext.PaymentMethods.Where(x => !x.IsDeleted && x.IsCustomerDefault).Select(x => x.Id).FirstOrDefault();
            }
            //Customer deadline
            var deadLineDescr = item.cliente.nom_cd_pago.ToString();
            // Matches the deadline by exact description; 0 means no match, so the customer-default
            // deadline is used instead.
            customer.DeadlineId = dbContext.Deadlines.Where(x => !x.IsDeleted && x.Description == deadLineDescr).Select(x => x.Id).FirstOrDefault();
            if (customer.DeadlineId == 0)
            {
                customer.DeadlineId = dbContext.Deadlines.Where(x => !x.IsDeleted && x.IsCustomerDefault).Select(x => x.Id).FirstOrDefault();
            }
            customer.IsActive = item.cliente.estado == "Activo";
            // Numeric codes are compared as strings; for example, vendedor 7 matches Code "7" but
            // not "07". No match leaves SalesAgentId at 0.
            var salesAgentCode = item.cliente.vendedor.ToString();
            //Customer agent
            customer.SalesAgentId = dbContext.SalesAgents.Where(x => !x.IsDeleted && x.Code == salesAgentCode).Select(x => x.Id).FirstOrDefault();
            var transportAreaCode = item.cliente.zona.ToString();
            //Customer area
            customer.TransportAreaId = dbContext.TransportAreas.Where(x => !x.IsDeleted && x.Code == transportAreaCode).FirstOrDefault()?.Id;

            // Customer type and order confirmation rule come from app settings, not from the
            // listing. Each default lookup below takes the first default row, or 0 if there is
            // none.
            customer.CustomerTypeId = AppSettings.GetValue<int>("Advanced.ComboBoxItemsIds.CustomerTypes:Effective");
            customer.CarriageTypeId = dbContext.CarriageTypes.Where(x => !x.IsDeleted && x.IsDefault).Select(x => x.Id).FirstOrDefault();
            customer.TransportTypeId = dbContext.TransportTypes.Where(x => !x.IsDeleted && x.IsDefault).Select(x => x.Id).FirstOrDefault();
            customer.VatId = dbContext.Vats.Where(x => !x.IsDeleted && x.IsDefault).Select(x => x.Id).FirstOrDefault();
            customer.CurrencyId = dbContext.Currencies.Where(x => !x.IsDeleted && x.IsDefault).Select(x => x.Id).FirstOrDefault();
            customer.OrderConfirmationRuleId = AppSettings.GetValue<int>("Advanced.ComboBoxItemsIds.OrderConfirmationRules:Recommended");
            // Both discounts are reset to 0 on every import, which overwrites values on existing
            // customers.
            customer.Discount1 = 0;
            customer.Discount2 = 0;

            // A new Customer is not yet tracked, so it reports Detached.
            if(dbContext.Entry(customer).State == System.Data.Entity.EntityState.Detached)
            {
                dbContext.Customers.Add(customer);
            }

            // Each item is saved on its own, so earlier items stay committed even if a later one
            // fails. A result of -1 is reported with the customer's code and name.
            if (dbContext.SaveChanges() == -1)
            {
                resultMessage = "Cannot save customer " + customer.Code + "-" + customer.Name1;
                return (0, resultMessage);
            }

            // On success, returns the saved Id with an empty message; the failure paths return Id
            // 0.
            return (customer.Id, resultMessage);
        }
    }
}
