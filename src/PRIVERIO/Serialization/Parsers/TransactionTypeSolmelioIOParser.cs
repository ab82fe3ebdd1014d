/*
 * Converts transaction types between the domain entity and the serialized object model, and looks
 * up the database id of a received one by code. Unlike the neighbouring parsers, this lookup never
 * inserts: an unknown code gives 0, or null through TryGetId.
 */
using CyroNor.PRIVERIO.Serialization.ObjectModels;
using ERP.Database;
using ERP.Domain;
using ERP.Domain.Utilities.MathExtensions;
using System.Linq;

namespace CyroNor.PRIVERIO.Serialization.Parsers
{
    public class TransactionTypeSolmelioIOParser : BaseSolmelioIOParser
    {
        public static TransactionType Decode(TransactionTypeObjectModel TransactionTypeObjectModel)
        {
            if (TransactionTypeObjectModel == null)
            {
                return null;
            }

            return new TransactionType
            {
                Code = TransactionTypeObjectModel.code,
                ExternalCode = TransactionTypeObjectModel.externalCode,
                Description = TransactionTypeObjectModel.description,
                TrayAssemblyActionType = TransactionTypeObjectModel.trayAssemblyActionType
            };
        }

        public static TransactionTypeObjectModel Encode(TransactionType entity)
        {
            if (entity == null)
            {
                return null;
            }

            return new TransactionTypeObjectModel
            {
                code = entity.Code,
                externalCode = entity.ExternalCode,
                description = entity.Description,
                trayAssemblyActionType = entity.TrayAssemblyActionType
            };
        }

        /// <summary>
        /// Only undeleted rows with the same Code count. A null input or no match returns 0, and
        /// nothing is added to the database.
        /// </summary>
        public static int GetId(TransactionType receivedTransactionType, ErpDatabaseContainer dbContext)
        {
            if (receivedTransactionType is null)
            {
                return 0;
            }

            int id = dbContext.TransactionTypes.Where(x => x.Code == receivedTransactionType.Code && !x.IsDeleted).Select(x => x.Id).FirstOrDefault();

            if (!((int?)id).IsNullOrZero())
            {
                return id;
            }

            return 0;
        }

        /// <summary>
        /// GetId already returns 0 for null input, and that 0 becomes null here; any nonzero id
        /// passes through unchanged.
        /// </summary>
        public static int? TryGetId(TransactionType receivedTransactionType, ErpDatabaseContainer dbContext)
        {
            var id = GetId(receivedTransactionType, dbContext);

            return id == 0 ? null : (int?)id;
        }
    }
}
