/*
 * Maps machines between Machine and MachineObjectModel by Code and Description, and looks up the
 * id of an existing machine. Unlike GetId in the other parsers here, this one never inserts: an
 * unknown or null machine gives 0.
 */
using System.Linq;
using CyroNor.PRIVERIO.Serialization.ObjectModels;
using ERP.Database;
using ERP.Domain;

namespace CyroNor.PRIVERIO.Serialization.Parsers
{
    public class MachineSolmelioIOParser : BaseSolmelioIOParser
    {
        #region Methods: Public

        public static Machine Decode(MachineObjectModel MachineObjectModel)
        {
            if (MachineObjectModel == null)
            {
                return null;
            }

            var entity = new Machine()
            {
                Code = MachineObjectModel.code,
                Description = MachineObjectModel.description,
            };

            return entity;
        }

        public static MachineObjectModel Encode(Machine entity)
        {
            if (entity == null)
            {
                return null;
            }

            var objectModel = new MachineObjectModel()
            {
                code = entity.Code,
                description = entity.Description
            };

            return objectModel;
        }

        public static int GetId(Machine receivedMachine, ErpDatabaseContainer dbContext)
        {
            if (receivedMachine == null)
            {
                return default;
            }

            // FirstOrDefault returns 0 when no undeleted machine has this Code. That 0 is returned
            // as is, so callers must treat 0 as not found.
            var machineId = (from x in dbContext.Machines
                             where x.Code == receivedMachine.Code
                             && !x.IsDeleted
                             select x.Id
                             ).FirstOrDefault();

            return machineId;
        }

        #endregion
    }
}
