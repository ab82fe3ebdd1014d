/*
 * Maps payment methods between the domain entity and its object model, and resolves a received
 * payment method to a database id. Decode and Encode carry the code, external code, description
 * and both discounts. When no non-deleted row has the received code, GetId inserts a new row. That
 * row also copies the customer and supplier default flags and looks up both printed bank
 * information combo box items.
 */
using CyroNor.PRIVERIO.Serialization.ObjectModels;
using ERP.Database;
using ERP.Domain;
using ERP.Domain.Utilities.MathExtensions;
using System.Linq;

namespace CyroNor.PRIVERIO.Serialization.Parsers
{
    public class PaymentMethodSolmelioIOParser : BaseSolmelioIOParser
    {
        /***************
        * !NOTE: it does not care about matching database entities: only object model property to C# entity property
        ***************/
        public static PaymentMethod Decode(PaymentMethodObjectModel paymentMethodObjectModel)
        {
            if (paymentMethodObjectModel == null)
                return null;

            return new PaymentMethod()
            {
                Code = paymentMethodObjectModel.code,
                ExternalCode = paymentMethodObjectModel.externalCode,
                Description = paymentMethodObjectModel.description,
                Discount1 = paymentMethodObjectModel.discount1,
                Discount2 = paymentMethodObjectModel.discount2,
            };
        }

        public static PaymentMethodObjectModel Encode(PaymentMethod entity)
        {
            if (entity == null)
                return null;

            return new PaymentMethodObjectModel()
            {
                code = entity.Code,
                externalCode = entity.ExternalCode,
                description = entity.Description,
                discount1 = entity.Discount1,
                discount2 = entity.Discount2,
            };
        }

        /// <summary>
        /// Returns 0 for null input. Matching is by code alone, and a found id is returned as is,
        /// so the received flags and discounts do not update the stored row.
        /// </summary>
        public static int GetId(PaymentMethod receivedPaymentMethod, ErpDatabaseContainer dbContext)
        {
            if (receivedPaymentMethod == null)
                return 0;

            int paymentMethodId = dbContext.PaymentMethods.Where(x => x.Code == receivedPaymentMethod.Code && !x.IsDeleted).Select(x => x.Id).FirstOrDefault();
            if (!paymentMethodId.IsNullOrZero())
                return paymentMethodId;

            // create then the payment method
            PaymentMethod paymentMethod = new PaymentMethod();
            paymentMethod.Code = receivedPaymentMethod.Code;
            // External code is copied as given, with no fallback to the code as the paper type
            // insert has.
            paymentMethod.ExternalCode = receivedPaymentMethod.ExternalCode;
            paymentMethod.Description = receivedPaymentMethod.Description;
            paymentMethod.Discount1 = receivedPaymentMethod.Discount1;
            paymentMethod.Discount2 = receivedPaymentMethod.Discount2;
            paymentMethod.IsCustomerDefault = receivedPaymentMethod.IsCustomerDefault;
            paymentMethod.IsSupplierDefault = receivedPaymentMethod.IsSupplierDefault;
            // Each bank information item is resolved by item name plus its combo box description
            // among non-deleted items. An unmatched item stores 0, and an absent item leaves the
            // property at its default.
            if (receivedPaymentMethod.PrintedCustomerBankInformationsIdComboBoxItem != null)
                paymentMethod.PrintedCustomerBankInformationsId = dbContext.ComboBoxItems.Where(x => x.Name == receivedPaymentMethod.PrintedCustomerBankInformationsIdComboBoxItem.Name && !x.IsDeleted && x.ComboBox.Description == receivedPaymentMethod.PrintedCustomerBankInformationsIdComboBoxItem.ComboBox.Description).Select(x => x.Id).FirstOrDefault();
            if (receivedPaymentMethod.PrintedSupplierBankInformationsIdComboBoxItem != null)
                paymentMethod.PrintedSupplierBankInformationsId = dbContext.ComboBoxItems.Where(x => x.Name == receivedPaymentMethod.PrintedSupplierBankInformationsIdComboBoxItem.Name && !x.IsDeleted && x.ComboBox.Description == receivedPaymentMethod.PrintedSupplierBankInformationsIdComboBoxItem.ComboBox.Description).Select(x => x.Id).FirstOrDefault();

            // The new row is committed here together with any other pending changes on the
            // context. The returned Id is the key assigned on insert.
            dbContext.PaymentMethods.Add(paymentMethod);
            dbContext.SaveChanges();
            return paymentMethod.Id;
        }
    }
}
