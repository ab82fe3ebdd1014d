namespace CyroNor.PRIVERIO.Serialization.Parsers{
    using ERP.Database;
    using CyroNor.PRIVERIO.Serialization.ObjectModels;
    using ERP.Domain;
    using ERP.Domain.DatabaseContextManager;
    using ERP.Domain.Utilities.MathExtensions;
    using System.Linq;
    public class ConaiSolmelioIOParser : BaseSolmelioIOParser{
        
        public static ConaiCodification Decode(ConaiObjectModel ConaiObjectModel)
        {
            if (ConaiObjectModel == null)
            {
                return null;
            }

            return new ConaiCodification()
            {
                Code = ConaiObjectModel.code,
                Description = ConaiObjectModel.description,
                IsDefault = ConaiObjectModel.isDefault
            };
        }

        
        public static ConaiObjectModel Encode(ConaiCodification entity)
        {
            if (entity == null)
            {
                return null;
            }

            return new ConaiObjectModel()
            {
                code = entity.Code,
                description = entity.Description,
                isDefault = entity.IsDefault
            };
        }

        
        /// <summary>
        /// Decode turns a null model into null, which the overload below returns before opening any
        /// context.
        /// </summary>
        public static ConaiCodification Store(ConaiObjectModel conaiObjectModel)
        {
            return Store(Decode(conaiObjectModel));
        }

        
        public static ConaiCodification Store(ConaiCodification receivedConaiCodification)
        {
            if (receivedConaiCodification == null)
            {
                return null;
            }

            // The context is disposed when this block ends, so the entity returned is no longer
            // tracked by any context.
            using (var context = new ErpDatabaseContainer(ConnectionStringsManager.SelectedConnectionString))
            {
                var dbConaiCodification = context.ConaiCodifications.Where(x => x.Code == receivedConaiCodification.Code && !x.IsDeleted).FirstOrDefault();
                // A new row gets only Code here. Description and IsDefault are set below on both
                // paths.
                if (dbConaiCodification == null)
                {
                    dbConaiCodification = new ConaiCodification()
                    {
                        Code = receivedConaiCodification.Code
                    };

                    context.ConaiCodifications.Add(dbConaiCodification);
                }
                
                // The received values replace the stored ones on an existing row, including null
                // or false values.
                dbConaiCodification.Description = receivedConaiCodification.Description;
                dbConaiCodification.IsDefault = receivedConaiCodification.IsDefault;

                context.SaveChanges();

                return dbConaiCodification;
            }
        }

        
        public static int GetId(ConaiCodification receivedConaiCodification, ErpDatabaseContainer dbContext)
        {
            if (receivedConaiCodification == null)
            {
                return 0;
            }
            // Resolving an id this way rewrites Description and IsDefault of a matching row, just
            // as Store does, and saves through Store's context.
            return Store(receivedConaiCodification)?.Id ?? 0;
        }
        
        public static int? TryGetId(ConaiCodification receivedConaiCodification, ErpDatabaseContainer dbContext)
        {
            if (receivedConaiCodification == null)
            {
                return null;
            }

            int? id = GetId(receivedConaiCodification, dbContext);
            // A null codification yields null. Any id from GetId that IsNullOrZero flags is also
            // returned as null.
            return id.IsNullOrZero() ? null : id;
        }
    }
}
