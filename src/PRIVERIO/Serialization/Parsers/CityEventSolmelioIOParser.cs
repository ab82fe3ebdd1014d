/*
 * Flattens cities into CityEventObjectModel records that carry the names and codes of each city's
 * province, region and country. For each city it follows Province, Region and Country by Id in one
 * shared context and skips deleted rows. The output holds one record per input city, in input
 * order.
 */
using CyroNor.PRIVERIO.Serialization.ObjectModels;
using ERP.Database;
using ERP.Domain;
using ERP.Domain.DatabaseContextManager;
using ERP.Domain.Utilities.MathExtensions;
using System.Collections.Generic;
using System.Linq;

namespace CyroNor.PRIVERIO.Serialization.Parsers
{
    public class CityEventSolmelioIOParser : BaseSolmelioIOParser
    {
        public static List<CityEventObjectModel> EncodeMany(List<City> entities)
        {
            // A null list and an empty one both return null, not an empty list.
            if (entities == null || !entities.Any())
                return null;

            using (ErpDatabaseContainer dbContext = new ErpDatabaseContainer(ConnectionStringsManager.SelectedConnectionString))
            {
                dbContext.Configuration.LazyLoadingEnabled = true;

                var cities = new List<CityEventObjectModel>();

                entities.ToList().ForEach(entity =>
                {
                    var province = dbContext
                        .Provinces
                        .Where(x => x.Id == entity.ProvinceId && !x.IsDeleted)
                        .FirstOrDefault();

                    // A missing province leaves regionId null, so the region lookup and then the
                    // country lookup find nothing, and their fields fall back to empty strings.
                    var regionId = province?.RegionId;
                    var region = dbContext
                        .Regions
                        .Where(x => x.Id == regionId && !x.IsDeleted)
                        .FirstOrDefault();

                    var countryId = region?.CountryId;
                    var country = dbContext
                        .Countries
                        .Where(x => x.Id == countryId && !x.IsDeleted)
                        .FirstOrDefault();

                    // Empty strings, not null, stand in for any level that was not found or is
                    // deleted.
                    cities.Add(new CityEventObjectModel
                    {
                        city = entity.Name,
                        province = province?.Name ?? "",
                        provinceCode = province?.Code ?? "",
                        region = region?.Name ?? "",
                        country = country?.Name ?? "",
                        countryCode = country?.Code ?? ""
                    });
                });

                return cities;
            }
        }

        #region INTERNAL
        #endregion
    }
}
