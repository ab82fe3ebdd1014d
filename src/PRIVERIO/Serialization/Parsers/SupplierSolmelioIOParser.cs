/*
 * Converts suppliers between the ERP domain entity and the serialized object model, and resolves a
 * received supplier to a database id. Decode and Encode copy the flat fields and pass each related
 * entity (VAT, payment method, carriage and transport type, currency, deadline, city, delivery
 * date type) to that entity's own parser, so a supplier is read or written as a tree. GetId looks
 * for an undeleted supplier with the same code. When none exists it inserts one, first resolving
 * each related entity to an id through the matching parsers, which may insert rows of their own.
 * TryGetId wraps GetId with a nullable result.
 */
using CyroNor.PRIVERIO.Serialization.ObjectModels;
using ERP.Database;
using ERP.Domain;
using ERP.Domain.Utilities.MathExtensions;
using System.Linq;

namespace CyroNor.PRIVERIO.Serialization.Parsers
{
    public class SupplierSolmelioIOParser : BaseSolmelioIOParser
    {
        public static Supplier Decode(SupplierObjectModel SupplierObjectModel)
        {
            if (SupplierObjectModel == null)
            {
                return null;
            }

            // Each related object is decoded by its own parser.
            // TransportTypeSolmelioIOParser.Decode, for one, returns null for a null model, which
            // leaves TransportType null.
            return new Supplier
            {
                Code = SupplierObjectModel.code,
                ExternalCode = SupplierObjectModel.externalCode,
                Name1 = SupplierObjectModel.name1,
                Name2 = SupplierObjectModel.name2,
                Name3 = SupplierObjectModel.name3,
                Cap = SupplierObjectModel.cap,
                Address = SupplierObjectModel.address,
                VatNumber = SupplierObjectModel.vatNumber,
                FiscalCode = SupplierObjectModel.fiscalCode,
                PhoneNumber = SupplierObjectModel.phoneNumber,
                FaxNumber = SupplierObjectModel.faxNumber,
                Email = SupplierObjectModel.email,
                Discount1 = SupplierObjectModel.discount1,
                Discount2 = SupplierObjectModel.discount2,
                Distance = SupplierObjectModel.distance,
                Vat = VatSolmelioIOParser.Decode(SupplierObjectModel.vat),
                PaymentMethod = PaymentMethodSolmelioIOParser.Decode(SupplierObjectModel.paymentMethod),
                CarriageType = CarriageTypeSolmelioIOParser.Decode(SupplierObjectModel.carriageType),
                TransportType = TransportTypeSolmelioIOParser.Decode(SupplierObjectModel.transportType),
                Currency = CurrencySolmelioIOParser.Decode(SupplierObjectModel.currency),
                Deadline = DeadlineSolmelioIOParser.Decode(SupplierObjectModel.deadline),
                City = CitySolmelioIOParser.Decode(SupplierObjectModel.city),
                DeliveryDateTypeIdComboBoxItem = ComboBoxItemSolmelioIOParser.Decode(SupplierObjectModel.deliveryDateType),
            };
        }

        /// <summary>
        /// Writes the same fields Decode reads, in a different order, and encodes related entities
        /// through their parsers; a null entity gives null.
        /// </summary>
        public static SupplierObjectModel Encode(Supplier entity)
        {
            if (entity == null)
            {
                return null;
            }

            return new SupplierObjectModel
            {
                code = entity.Code,
                externalCode = entity.ExternalCode,
                name1 = entity.Name1,
                name2 = entity.Name2,
                name3 = entity.Name3,
                cap = entity.Cap,
                address = entity.Address,
                vatNumber = entity.VatNumber,
                fiscalCode = entity.FiscalCode,
                phoneNumber = entity.PhoneNumber,
                faxNumber = entity.FaxNumber,
                email = entity.Email,
                discount1 = entity.Discount1,
                discount2 = entity.Discount2,
                distance = entity.Distance,
                deliveryDateType = ComboBoxItemSolmelioIOParser.Encode(entity.DeliveryDateTypeIdComboBoxItem),
                city = CitySolmelioIOParser.Encode(entity.City),
                paymentMethod = PaymentMethodSolmelioIOParser.Encode(entity.PaymentMethod),
                carriageType = CarriageTypeSolmelioIOParser.Encode(entity.CarriageType),
                transportType = TransportTypeSolmelioIOParser.Encode(entity.TransportType),
                currency = CurrencySolmelioIOParser.Encode(entity.Currency),
                deadline = DeadlineSolmelioIOParser.Encode(entity.Deadline),
                vat = VatSolmelioIOParser.Encode(entity.Vat)
            };
        }

        /// <summary>
        /// Returns the id of the undeleted supplier whose Code equals the received one, and inserts
        /// a new supplier when there is none. A null supplier yields 0 without touching the
        /// database. Matching is by Code alone, so an existing row is returned unchanged even when
        /// the received fields differ.
        /// </summary>
        public static int GetId(Supplier receivedSupplier, ErpDatabaseContainer dbContext)
        {
            if (receivedSupplier is null)
            {
                return 0;
            }

            // FirstOrDefault on the projected int column yields 0 when no row matches, which sends
            // control past the check below to the insert.
            int id = dbContext.Suppliers.Where(x => x.Code == receivedSupplier.Code && !x.IsDeleted).Select(x => x.Id).FirstOrDefault();

            if (!((int?)id).IsNullOrZero())
            {
                return id;
            }

            // The new row copies fields that Decode never fills, such as IsTrayAssembly, Iban or
            // IrpfKey. On a supplier produced by Decode, these keep whatever a new Supplier starts
            // with.
            var supplier = new Supplier();
            supplier.Code = receivedSupplier.Code;
            supplier.ExternalCode = receivedSupplier.ExternalCode;
            supplier.Name1 = receivedSupplier.Name1;
            supplier.Name2 = receivedSupplier.Name2;
            supplier.Name3 = receivedSupplier.Name3;
            supplier.Email = receivedSupplier.Email;
            supplier.FaxNumber = receivedSupplier.FaxNumber;
            supplier.PhoneNumber = receivedSupplier.PhoneNumber;
            supplier.Discount1 = receivedSupplier.Discount1;
            supplier.Discount2 = receivedSupplier.Discount2;
            supplier.Distance = receivedSupplier.Distance;
            supplier.Cap = receivedSupplier.Cap;
            supplier.IsTrayAssembly = receivedSupplier.IsTrayAssembly;
            supplier.AccountingAccount = receivedSupplier.AccountingAccount;
            supplier.AccountingCounterpart = receivedSupplier.AccountingCounterpart;
            supplier.Iban = receivedSupplier.Iban;
            supplier.SwiftCode = receivedSupplier.SwiftCode;
            supplier.IrpfKey = receivedSupplier.IrpfKey;
            supplier.IrpfSubKey = receivedSupplier.IrpfSubKey;
            supplier.Address = receivedSupplier.Address;
            // SalesAgent goes through TryGetId and gives a nullable id, while the other relations
            // use GetId. Each of these lookups can insert its related row before this supplier is
            // saved, as TransportTypeSolmelioIOParser.GetId does.
            supplier.SalesAgentId = SalesAgentSolmelioIOParser.TryGetId(receivedSupplier.SalesAgent, dbContext);
            supplier.DeadlineId = DeadlineSolmelioIOParser.GetId(receivedSupplier.Deadline, dbContext);
            supplier.DeliveryDateTypeId = ComboBoxItemSolmelioIOParser.GetId(receivedSupplier.DeliveryDateTypeIdComboBoxItem, dbContext);
            supplier.CityId = CitySolmelioIOParser.GetId(receivedSupplier.City, dbContext);
            supplier.PaymentMethodId = PaymentMethodSolmelioIOParser.GetId(receivedSupplier.PaymentMethod, dbContext);
            supplier.CarriageTypeId = CarriageTypeSolmelioIOParser.GetId(receivedSupplier.CarriageType, dbContext);
            supplier.TransportTypeId = TransportTypeSolmelioIOParser.GetId(receivedSupplier.TransportType, dbContext);
            supplier.CurrencyId = CurrencySolmelioIOParser.GetId(receivedSupplier.Currency, dbContext);
            // VatId is resolved only when a VAT is present; otherwise it keeps the value a new
            // Supplier has.
            if (receivedSupplier.Vat != null)
                supplier.VatId = VatSolmelioIOParser.GetId(receivedSupplier.Vat, dbContext);
            supplier.VatNumber = receivedSupplier.VatNumber;
            supplier.FiscalCode = receivedSupplier.FiscalCode;

            // SaveChanges runs before Id is read, so the inserted row's key is in place when it is
            // returned.
            dbContext.Suppliers.Add(supplier);
            dbContext.SaveChanges();

            return supplier.Id;
        }

        /// <summary>
        /// Nullable form of GetId: it gives null for a null supplier or a zero id, and otherwise
        /// the same id. Like GetId, it inserts a missing supplier.
        /// </summary>
        public static int? TryGetId(Supplier receivedSupplier, ErpDatabaseContainer dbContext)
        {
            if (receivedSupplier is null)
                return null;

            var id = GetId(receivedSupplier, dbContext);

            return ((int?)id).IsNullOrZero() ? null : (int?)id;
        }
    }
}
