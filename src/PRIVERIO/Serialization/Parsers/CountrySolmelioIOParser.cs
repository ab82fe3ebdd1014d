namespace CyroNor.PRIVERIO.Serialization.Parsers{
    using CyroNor.PRIVERIO.Serialization.ObjectModels;
    using ERP.Database;
    using ERP.Domain;
    using ERP.Domain.Utilities.MathExtensions;
    using System.Linq;
    public class CountrySolmelioIOParser : BaseSolmelioIOParser{
        
        public static Country Decode(CountryObjectModel CountryObjectModel)
        {
            if (CountryObjectModel == null)
            {
                return null;
            }

            return new Country()
            {
                Code = CountryObjectModel.code,
                Name = CountryObjectModel.name
            };
        }

        
        public static CountryObjectModel Encode(Country entity)
        {
            if (entity == null)
            {
                return null;
            }

            return new CountryObjectModel()
            {
                name = entity.Name,
                code = entity.Code
            };
        }

        
        public static int GetId(ERP.Database.Country receivedCountry, ErpDatabaseContainer dbContext)
        {
            if (receivedCountry == null)
            {
                return 0;
            }
            // Soft-deleted rows are skipped. Id is selected as an int, so a missing row gives 0
            // and falls through to the insert.
            int? id = dbContext.Countries.Where(x => x.Code == receivedCountry.Code && !x.IsDeleted).Select(x => x.Id).FirstOrDefault();
            if (!id.IsNullOrZero())
            {
                return id ?? 0;
            }
            var newCountry = new Country();
            newCountry.Code = receivedCountry.Code;
            newCountry.Name = receivedCountry.Name;
            // PhonePrefix, IsoCode and DeliveryDelay are copied only on insert. Decode never sets
            // them, so a decoded country is inserted with whatever values the Country constructor
            // leaves in them.
            newCountry.PhonePrefix = receivedCountry.PhonePrefix;
            newCountry.IsoCode = receivedCountry.IsoCode;
            newCountry.DeliveryDelay = receivedCountry.DeliveryDelay;
            dbContext.Countries.Add(newCountry);
            // This commits all pending changes in the caller's context, and only then is the new
            // Id read.
            dbContext.SaveChanges();
            return newCountry.Id;
        }
    }
}
