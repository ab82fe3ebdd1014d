/*
 * Exchanges supplier data between Ellarix and the ERP. GetSuppliers turns an import code into a
 * request body and passes it to BaseHelper.GetEntities. ImportSupplier upserts one supplier from
 * an Ellarix item, keyed by its account number. It resolves city, payment method and deadline by
 * lookup with default fallbacks, then saves immediately through the caller's context.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ERP.Database;
using CyroNor.Ellarix.Objects;
using ERP.Domain;
using ERP.Domain.Components;
using ERP.Domain.Utilities.String;
using RestSharp;
using ERP.Domain.Utilities.DateTime;

namespace CyroNor.Ellarix.Requests.Suppliers
{
    public class Helper
    {
        public static async Task<Response> GetSuppliers(CyroNorion cyroNorion)
        {
            try
            {
                // If an import code is set but matches no supplier, the body is null. That case
                // and every other failure are rethrown as a plain Exception prefixed "Error Api:
                // ".
                Body body = await _buildBody(cyroNorion.ImportCode);

                if (body == null) { throw new Exception("supplier not found"); }

                return await BaseHelper.GetEntities(cyroNorion, body);
            }
            catch (Exception e)
            {
                throw new Exception("Error Api: " + e.Message);
            }
        }

        private static async Task<Body> _buildBody(string importCode)
        {
            using (ErpDatabaseContainer databaseContext = new ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.
                SelectedConnectionString))
            {
                Supplier supplier = null;
                p_filtros pFilters = null;
                // A blank import code sends type "proveedores" with no filter. Otherwise the
                // filter is the supplier's Name1 as razon_soc, and an unknown code returns null.
                if (!string.IsNullOrWhiteSpace(importCode))
                {
                    supplier = databaseContext.Suppliers.Where(x => !x.IsDeleted && x.Code == importCode).FirstOrDefault();

                    if (supplier == null) { return null; }
                    pFilters = new p_filtros()
                    {
                        razon_soc = supplier.Name1,
                    };
                }
                return new Body()
                {
                    p_tipo = "proveedores",
                    p_filtros = pFilters
                };
            }
        }

        /// <summary>
        /// Returns (id, "") on success, and (0, message) when proveedor is missing or SaveChanges
        /// returns -1. Suppliers are matched by Code equal to the account number: an existing
        /// non-deleted one is updated in place, otherwise a new one is added.
        /// </summary>
        public static async Task<(int id, string error)> ImportSupplier(ErpDatabaseContainer dbContext, Ellarix.Objects.item item)
        {
            string error = string.Empty;

            if (item.proveedor == null)
            {
                error = "Missing supplier infos";
                return (0, error);
            }

            string code = item.cuenta.ncta.ToString();

            var supplier = dbContext.Suppliers.Where(x => !x.IsDeleted && x.Code == code).FirstOrDefault();
            if (supplier == null)
            {
                supplier = new Supplier();
            }
            supplier.Code = code;
            supplier.ExternalCode = code;
            supplier.Name1 = item.cuenta.razon_soc;
            supplier.Name3 = item.cuenta.nfantasia;
            supplier.Address = item.cuenta.calle;
            // FirstOrDefault over ids yields 0 when no city matches, which is what the check below
            // tests.
            supplier.CityId = dbContext.Cities.Where(x => !x.IsDeleted && x.Code == item.cuenta.cp).Select(x => x.Id).FirstOrDefault();

            if (supplier.CityId == 0) // If no ZipCode, try by City Description
            {
                supplier.CityId = dbContext.Cities.Where(x => !x.IsDeleted && x.Name == item.cuenta.localidad).Select(x => x.Id).FirstOrDefault();
            }

            supplier.PhoneNumber = item.cuenta.telefono.Truncate(20);
            supplier.Email = item.cuenta.email;
            supplier.FaxNumber = item.cuenta.fax;
            string vatTypeDescription = item.cuenta.nom_cdfiscal;
            // The fiscal category text picks the payment method by substring, checked in the order
            // EXPORTACION, INSCRIPTO, IMPORTACION. If none matches, an existing supplier keeps its
            // previous method. A resulting 0 falls back to the customer-default method.
            if (vatTypeDescription.Contains("EXPORTACION"))
            {
                supplier.PaymentMethodId = dbContext.PaymentMethods.Where(x => !x.IsDeleted && x.Description.Contains("Exportacion")).Select(x => x.Id).FirstOrDefault();
            }
            else if (vatTypeDescription.Contains("INSCRIPTO"))
            {
                supplier.PaymentMethodId = dbContext.PaymentMethods.Where(x => !x.IsDeleted && x.Description.Contains("Local")).Select(x => x.Id).FirstOrDefault();
            }
            else if (vatTypeDescription.Contains("IMPORTACION"))
            {
                supplier.PaymentMethodId = dbContext.PaymentMethods.Where(x => !x.IsDeleted && x.Description.Contains("Importacion")).Select(x => x.Id).FirstOrDefault();
            }
            if (supplier.PaymentMethodId == 0)
            {
                supplier.PaymentMethodId = dbContext.PaymentMethods.Where(x => !x.IsDeleted && x.IsCustomerDefault).Select(x => x.Id).FirstOrDefault();
            }

            string deadLineDescr = item.proveedor.cd_pago.ToString(); //se obtiene de vendor datasource
            // The deadline is matched by comparing its description with the text of cd_pago, and
            // falls back to the supplier-default deadline.
            supplier.DeadlineId = dbContext.Deadlines.Where(x => !x.IsDeleted && x.Description == deadLineDescr).Select(x => x.Id).FirstOrDefault();
            if (supplier.DeadlineId == 0)
            {
                supplier.DeadlineId = dbContext.Deadlines.Where(x => !x.IsDeleted && x.IsSupplierDefault).Select(x => x.Id).FirstOrDefault();
            }
            supplier.DeliveryDateTypeId = AppSettings.GetValue<int>("Advanced.ComboBoxItemsIds.SupplierDeliveryDateTypes:Day");
            supplier.IsActive = item.proveedor.estado == "Activo";

            // Carriage, transport, VAT and currency are reset to current defaults, and discounts
            // to 0, on every import, overwriting the values of existing suppliers.
            supplier.CarriageTypeId = dbContext.CarriageTypes.Where(x => !x.IsDeleted && x.IsDefault).Select(x => x.Id).FirstOrDefault();
            supplier.TransportTypeId = dbContext.TransportTypes.Where(x => !x.IsDeleted && x.IsDefault).Select(x => x.Id).FirstOrDefault();
            supplier.VatId = dbContext.Vats.Where(x => !x.IsDeleted && x.IsDefault).Select(x => x.Id).FirstOrDefault();
            supplier.CurrencyId = dbContext.Currencies.Where(x => !x.IsDeleted && x.IsDefault).Select(x => x.Id).FirstOrDefault();
            supplier.Discount1 = 0;
            supplier.Discount2 = 0;

            // Only a new, untracked supplier needs adding. A supplier loaded by the query is
            // already tracked, so SaveChanges persists its edits.
            if (dbContext.Entry(supplier).State == System.Data.Entity.EntityState.Detached) { dbContext.Suppliers.Add(supplier); }

            if (dbContext.SaveChanges() == -1)
            {
                error = "Cannot save supplier " + supplier.Code + "-" + supplier.Name1;
                return (0, error);
            }

            return (supplier.Id, error);
        }
    }
}
