namespace CyroNor.PRIVERIO.Serialization.Parsers{
    using CyroNor.PRIVERIO.Serialization.ObjectModels;
    using ERP.Database;
    using ERP.Domain;
    using ERP.Domain.Utilities.MathExtensions;
    using System.Linq;
    public class CurrencySolmelioIOParser : BaseSolmelioIOParser{
        
        public static Currency Decode(CurrencyObjectModel CurrencyObjectModel)
        {
            if (CurrencyObjectModel == null)
            {
                return null;
            }

            return new Currency()
            {
                Code = CurrencyObjectModel.code,
                Symbol = CurrencyObjectModel.symbol,
                Description = CurrencyObjectModel.description,
                IsDefault = CurrencyObjectModel.isDefault
            };
        }

        
        public static CurrencyObjectModel Encode(Currency entity)
        {
            if (entity == null)
            {
                return null;
            }

            return new CurrencyObjectModel()
            {
                code = entity.Code,
                description = entity.Description,
                symbol = entity.Symbol,
                isDefault = entity.IsDefault
            };
        }

        
        public static int GetId(ERP.Database.Currency receivedCurrency, ErpDatabaseContainer dbContext)
        {
            if (receivedCurrency == null)
            {
                // A null currency yields 0, which callers must treat as meaning no id.
                return 0;
            }
            // Matching uses Code alone among rows that are not soft-deleted. Symbol, Description
            // and IsDefault of an existing match are neither compared nor updated.
            int? id = dbContext.Currencies.Where(x => x.Code == receivedCurrency.Code && !x.IsDeleted).Select(x => x.Id).FirstOrDefault();
            if (!id.IsNullOrZero())
            {
                return id ?? 0;
            }
            var newCurrency = new Currency();
            newCurrency.Code = receivedCurrency.Code;
            newCurrency.Symbol = receivedCurrency.Symbol;
            newCurrency.Description = receivedCurrency.Description;
            // IsDefault is copied as received, and no other currency is changed here, so flags on
            // existing rows stay as they are.
            newCurrency.IsDefault = receivedCurrency.IsDefault;
            dbContext.Currencies.Add(newCurrency);
            // SaveChanges commits everything pending in the caller's context, not only this
            // currency, before the new Id is read.
            dbContext.SaveChanges();
            return newCurrency.Id;
        }
    }
}
