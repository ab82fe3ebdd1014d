/*
 * Builds an Ellarix article payload from an ERP product and posts it to the product route, in the
 * same flow as the dispatch-order helper. CreateOrUpdate wraps build errors as EllarixExceptions,
 * sends the JSON body and logs the exchange. It then rejects non-200/201 statuses, result "error"
 * and null data. _buildBody opens its own database context, loads the product with DefaultIncludes
 * and maps its codes, while the classification fields and both profile entries are fixed values.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using CyroNor.Ellarix.Objects.Product;
using ERP.Database;
using ERP.Domain;
using ERP.Domain.Utilities.MathExtensions;
using ERP.Domain.Utilities.String;
using RestSharp;

namespace CyroNor.Ellarix.Requests.Product
{
    public class Helper
    {
        /// <summary>
        /// These navigation properties are read by _buildBody and loaded in the same query. Each
        /// access returns a new list.
        /// </summary>
        public static List<string> DefaultIncludes { get { return new List<string> {
                    "ProductGroup.Material",
                    "ProductCategory",
                    "MainMeasureUnit",
                    "AlternativeMeasureUnit",
                    "ProductStatus",
                    "Vat"
                };
            }
        }

        /// <summary>
        /// Posts the product and returns the parsed response; builder errors are rethrown as
        /// EllarixExceptions, keeping any row-level list they already carry.
        /// </summary>
        public static async Task<Response> CreateOrUpdate(int productId)
        {
            RestRequest request = new RestRequest(RoutesManager.Product, Method.Post);

            Body body;

            try
            {
                // An EllarixExceptions is rebuilt from its list. Anything else, such as the null
                // dereference when no product has this id, becomes "Error Building Body" with its
                // message.
                body = await _buildBody(productId);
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

            // The request is logged before the checks, so rejected calls are recorded too.
            await client.LogRequest(request, response);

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
            using (ErpDatabaseContainer dbContext = new ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
            {
                var query = dbContext.Products.Where(x => x.Id == id);

                foreach (string include in DefaultIncludes)
                {
                    query = query.Include(include);
                }

                // The result is null when no product has this id.
                var product = query.Where(x => x.Id == id).FirstOrDefault();

                // cod_artic joins the group's external code and the product code, so "G1" and
                // "100" give "G1/100". Stock and production use the main unit, invoicing uses the
                // alternative unit, and activo mirrors ProductStatus.IsDefault.
                Body body = new Body
                {
                    p_payload = new PPayload
                    {
                        cod_artic = product.ProductGroup.ExternalCode + "/" + product.Code,
                        descripcion = product.Description1,
                        activo = product.ProductStatus.IsDefault,
                        tipo_art = "1",
                        rubro = "1",
                        subrubro = "0",
                        grupo = "0",
                        um_stock = product.MainMeasureUnit.ExternalCode,
                        um_fact = product.AlternativeMeasureUnit.ExternalCode,
                        um_prod = product.MainMeasureUnit.ExternalCode,
                        detalla_lotes = "N",
                        controla_existencia = true,
                        grp_impuesto = product.Vat.ExternalCode,
                        grp_imputa = product.ProductCategory.ExternalCode,
                        concepto_imp = "10",
                        observaciones = string.Empty
                    }
                };

                // Both profile entries are added with fixed codes and values on every call.
                body.p_payload.perfiles = new();

                body.p_payload.perfiles.Add(new() { cod_perfil = "11", cod_valor = "1" }); //Articulo Gravado IVA
                body.p_payload.perfiles.Add(new() { cod_perfil = "12", cod_valor = "1" }); //Stock

                return body;
            }
        }
    }
}
