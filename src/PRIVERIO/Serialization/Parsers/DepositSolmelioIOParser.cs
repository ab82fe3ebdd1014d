/*
 * Maps deposits between the Deposit entity and DepositObjectModel, and turns a received deposit
 * into a database id. Decode and Encode carry only Code and Description. GetId matches on Code
 * among undeleted rows and inserts and saves a new deposit when there is no match. TryGetId wraps
 * GetId and reports 0 as null.
 */
using System.Linq;
using CyroNor.PRIVERIO.Serialization.ObjectModels;
using ERP.Database;
using ERP.Domain;
using ERP.Domain.Utilities.MathExtensions;

namespace CyroNor.PRIVERIO.Serialization.Parsers
{
    public class DepositSolmelioIOParser : BaseSolmelioIOParser
    {
        #region Methods: Public

        public static Deposit Decode(DepositObjectModel DepositObjectModel)
        {
            if (DepositObjectModel == null)
            {
                return null;
            }

            var entity = new Deposit()
            {
                Code = DepositObjectModel.code,
                Description = DepositObjectModel.description
            };

            return entity;
        }

        public static DepositObjectModel Encode(Deposit entity)
        {
            if (entity == null)
            {
                return null;
            }

            var objectModel = new DepositObjectModel()
            {
                code = entity.Code,
                description = entity.Description
            };

            return objectModel;
        }

        public static int GetId(Deposit receivedDeposit, ErpDatabaseContainer dbContext)
        {
            if (receivedDeposit == null)
            {
                return default;
            }

            // Resolves to 0 when no undeleted deposit has this Code, which sends control to the
            // insert branch.
            var depositId = (from x in dbContext.Deposits
                             where x.Code == receivedDeposit.Code
                             && !x.IsDeleted
                             select x.Id
                             ).FirstOrDefault();

            if (depositId.IsNotNullNotZero())
            {
                return depositId;
            } else
            {
                // The new row also takes ExternalCode. Decode never sets it, so it is filled only
                // when the caller's Deposit already carries it.
                var deposit = new Deposit()
                {
                    Code = receivedDeposit.Code,
                    ExternalCode = receivedDeposit.ExternalCode,
                    Description = receivedDeposit.Description,
                };

                dbContext.Deposits.Add(deposit);
                dbContext.SaveChanges();

                return deposit.Id;
            }
        }

        /// <summary>
        /// Turns the 0 that GetId returns for a null deposit into null, so the result can go
        /// straight into a nullable id. A found or newly created deposit keeps its id.
        /// </summary>
        public static int? TryGetId(Deposit receivedDeposit, ErpDatabaseContainer dbContext)
        {
            var id = GetId(receivedDeposit, dbContext);

            if (id == default(int))
            {
                return null;
            }

            return id;
        }

        #endregion
    }
}
