/*
 * Maps pallet types field by field between the domain entity and its object model, in both
 * directions, and resolves a received pallet type to a database id. GetId matches on code among
 * non-deleted rows. When nothing matches, it inserts a new row built from the received fields and
 * commits it at once.
 */
using System.Linq;
using CyroNor.PRIVERIO.Serialization.ObjectModels;
using ERP.Database;
using ERP.Domain;
using ERP.Domain.Utilities.MathExtensions;

namespace CyroNor.PRIVERIO.Serialization.Parsers
{
    public class PalletTypeSolmelioIOParser : BaseSolmelioIOParser
    {
        /***************
        * !NOTE: it does not care about matching database entities: only object model property to C# entity property
        ***************/
        public static PalletType Decode(PalletTypeObjectModel PalletTypeObjectModel)
        {
            if (PalletTypeObjectModel == null)
                return null;

            return new PalletType()
            {
                Code = PalletTypeObjectModel.code,
                Description1 = PalletTypeObjectModel.description1,
                Description2 = PalletTypeObjectModel.description2,
                Description3 = PalletTypeObjectModel.description3,
                Width = PalletTypeObjectModel.width,
                Length = PalletTypeObjectModel.length,
                PalletWeight = PalletTypeObjectModel.palletWeight
            };
        }

        public static PalletTypeObjectModel Encode(PalletType entity)
        {
            if (entity == null)
                return null;

            return new PalletTypeObjectModel()
            {
                code = entity.Code,
                description1 = entity.Description1,
                description2 = entity.Description2,
                description3 = entity.Description3,
                width = entity.Width,
                length = entity.Length,
                palletWeight = entity.PalletWeight,
            };
        }

        /// <summary>
        /// Returns 0 for null input. Code is the only match key, so the other received fields are
        /// ignored when a live row with that code exists.
        /// </summary>
        public static int GetId(PalletType receivedPalletType, ErpDatabaseContainer dbContext)
        {
            if (receivedPalletType == null)
                return 0;

            int palletTypeId = dbContext.PalletTypes.Where(x => x.Code == receivedPalletType.Code && !x.IsDeleted).Select(x => x.Id).FirstOrDefault();
            // FirstOrDefault over ints gives 0 when no row matches, so 0 means not found. An
            // existing row with Id 7 returns 7 without any write.
            if (!palletTypeId.IsNullOrZero())
                return palletTypeId;

            // create then the pallet type
            PalletType palletType = new PalletType();
            palletType.Code = receivedPalletType.Code;
            palletType.Description1 = receivedPalletType.Description1;
            palletType.Description2 = receivedPalletType.Description2;
            palletType.Description3 = receivedPalletType.Description3;
            palletType.Width = receivedPalletType.Width;
            palletType.Length = receivedPalletType.Length;
            palletType.PalletWeight = receivedPalletType.PalletWeight;
            dbContext.PalletTypes.Add(palletType);
            // SaveChanges commits every pending change tracked by the passed context, not just
            // this insert. It also fills palletType.Id with the key assigned on insert, which is
            // then returned.
            dbContext.SaveChanges();
            return palletType.Id;
        }
    }
}
