/*
 * Turns a list of customers into lead object models. Each model copies the customer's code, names,
 * address, contact fields and deleted flag, and is marked as a prospect according to its customer
 * type. The conversion opens a database context that is disposed when the list is returned.
 */
using CyroNor.PRIVERIO.Serialization.ObjectModels;
using ERP.Database;
using ERP.Domain;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;

namespace CyroNor.PRIVERIO.Serialization.Parsers
{
    public class CustomerLeadSolmelioIOParser : BaseSolmelioIOParser
    {
        public static List<CustomerLeadAppObjectModel> EncodeMany(List<Customer> entities)
        {
            // A null or empty input yields null rather than an empty list, so callers must check
            // for null.
            if (entities == null || !entities.Any())
                return null;

            using (ErpDatabaseContainer dbContext = new ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
            {
                dbContext.Configuration.LazyLoadingEnabled = true;

                var customers = new List<CustomerLeadAppObjectModel>();
                entities.ToList().ForEach(entity =>
                {
                    var city = dbContext.Cities.Where(x => x.Id == entity.CityId && !x.IsDeleted).FirstOrDefault();
                    // isProspect is true only when the customer type item's resource key exactly
                    // equals the prospect key; any other type gives false.
                    customers.Add(new CustomerLeadAppObjectModel()
                    {
                        code = entity.Code,
                        name1 = entity.Name1,
                        name2 = entity.Name2,
                        name3 = entity.Name3,
                        address = entity.Address,
                        cap = entity.Cap,
                        email = entity.Email,
                        phoneNumber = entity.PhoneNumber,
                        isProspect = (entity.CustomerTypeIdComboBoxItem.NameResourceKey == "ComboBoxes.CustomerTypes.Items.ProspectCustomer"),
                        isDeleted = entity.IsDeleted,
                    });
                });

                return customers;
            }
        }
    }
}
