/*
 * Converts certifications between the Certification entity and CertificationObjectModel, carrying
 * the type as a combo box item through ComboBoxItemSolmelioIOParser. Store upserts by Code in its
 * own database context and saves at once. GetId and TryGetId go through Store, so asking for an Id
 * also writes the received description and type.
 */
using CyroNor.PRIVERIO.Serialization.ObjectModels;
using ERP.Database;
using ERP.Domain;
using ERP.Domain.DatabaseContextManager;
using ERP.Domain.Utilities.MathExtensions;
using System.Linq;

namespace CyroNor.PRIVERIO.Serialization.Parsers
{
    public class CertificationSolmelioIOParser : BaseSolmelioIOParser
    {
        public static Certification Decode(CertificationObjectModel CertificationObjectModel)
        {
            if (CertificationObjectModel == null)
                return null;

            return new Certification
            {
                Code = CertificationObjectModel.code,
                Description = CertificationObjectModel.description,
                TypeIdComboBoxItem = ComboBoxItemSolmelioIOParser.Decode(CertificationObjectModel.type)
            };
        }

        public static CertificationObjectModel Encode(Certification entity)
        {
            if (entity == null)
                return null;

            return new CertificationObjectModel
            {
                code = entity.Code,
                description = entity.Description,
                type = ComboBoxItemSolmelioIOParser.Encode(entity.TypeIdComboBoxItem)
            };
        }

        #region INTERNAL

        /// <summary>
        /// Decodes the model and upserts it; a null model ends as null.
        /// </summary>
        public static Certification Store(
            CertificationObjectModel certificationObjectModel
        )
        {
            return Store(Decode(certificationObjectModel));
        }

        /// <summary>
        /// Finds the live certification with the same Code or adds a new one, then overwrites
        /// Description and TypeId from the received values, so repeated calls with one Code update
        /// a single row instead of adding more.
        /// </summary>
        public static Certification Store(
            Certification receivedCertification
        )
        {
            if (receivedCertification == null)
                return null;

            using (ErpDatabaseContainer dbContext = new ErpDatabaseContainer(ConnectionStringsManager.SelectedConnectionString))
            {
                var entity = dbContext
                    .Certifications
                    .Where(x => x.Code == receivedCertification.Code && !x.IsDeleted)
                    .FirstOrDefault();

                if (entity == null)
                {
                    // Code is set only on creation; it is the match key and is not changed
                    // afterwards.
                    entity = new Certification
                    {
                        Code = receivedCertification.Code,
                    };

                    dbContext.Certifications.Add(entity);
                }

                entity.Description = receivedCertification.Description;
                // The type is matched by item and combo box; an absent or unmatched type leaves no
                // TypeId.
                entity.TypeId = ComboBoxItemSolmelioIOParser.TryGetId(receivedCertification.TypeIdComboBoxItem, dbContext);

                dbContext.SaveChanges();

                return entity;
            }
        }

        public static int GetId(
            Certification receivedCertification,
            ErpDatabaseContainer dbContext
        )
        {
            if (receivedCertification == null)
                return 0;

            // Store opens its own context and saves there, so the Id comes from a committed row; a
            // null result from Store maps to 0.
            return Store(receivedCertification)?.Id ?? 0;
        }

        /// <summary>
        /// Returns null instead of 0 for a null input or an Id that cannot be resolved.
        /// </summary>
        public static int? TryGetId(
            Certification receivedCertification,
            ErpDatabaseContainer dbContext
        )
        {
            if (receivedCertification == null)
                return null;

            var count = GetId(receivedCertification, dbContext);

            if (MathExtensions.IsNullOrZero(count))
                return null;

            return count;
        }

        #endregion
    }
}
