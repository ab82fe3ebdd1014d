/*
 * Maps cities to and from CityObjectModel, handling the province through ProvinceSolmelioIOParser.
 * It also resolves a decoded city to a database Id, inserting the city when no live city of that
 * name exists.
 */
using CyroNor.PRIVERIO.Serialization.ObjectModels;
using ERP.Database;
using ERP.Domain;
using ERP.Domain.DatabaseContextManager;
using ERP.Domain.Utilities.MathExtensions;
using System.Linq;

namespace CyroNor.PRIVERIO.Serialization.Parsers
{
    public class CitySolmelioIOParser : BaseSolmelioIOParser
    {
        public static City Decode(CityObjectModel CityObjectModel)
        {
            if (CityObjectModel == null)
                return null;

            return new City
            {
                Name = CityObjectModel.name,
                Province = ProvinceSolmelioIOParser.Decode(CityObjectModel.province)
            };
        }

        public static CityObjectModel Encode(City entity)
        {
            if (entity == null)
                return null;

            return new CityObjectModel
            {
                name = entity.Name,
                province = ProvinceSolmelioIOParser.Encode(entity.Province)
            };
        }

        #region INTERNAL

        /// <summary>
        /// Matches on Name alone, so a live city with the same name in a different province is
        /// reused.
        /// </summary>
        public static int GetId(
            City receivedCity,
            ErpDatabaseContainer dbContext
        )
        {
            if (receivedCity == null)
                return 0;

            var dbCity = dbContext
                .Cities
                .Where(x => x.Name == receivedCity.Name && !x.IsDeleted)
                .Select(x => x.Id)
                .FirstOrDefault();

            if (!MathExtensions.IsNullOrZero(dbCity))
                return dbCity;

            // The province is resolved, and inserted if needed, before the city is built, so
            // ProvinceId is already set when the city is saved.
            City city = new City
            {
                Name = receivedCity.Name,
                DeliveryDelay = receivedCity.DeliveryDelay,
                ProvinceId = ProvinceSolmelioIOParser.GetId(receivedCity.Province, dbContext)
            };

            dbContext.Cities.Add(city);
            // Saving makes the database assign city.Id, which is returned next.
            dbContext.SaveChanges();

            return city.Id;
        }

        #endregion
    }
}
