/*
 * Encodes invoice product transaction rows from InvoiceProductTransactionItem into
 * InvoiceProductTransactionObjectModel for output; there is no Decode and no database lookup.
 * Encode handles one row and EncodeMany a list. Both write out the same field mapping, so a change
 * to one has to be repeated in the other.
 */
using System.Collections.Generic;
using System.Linq;
using CyroNor.PRIVERIO.Serialization.ObjectModels;
using ERP.Database;
using ERP.Database.Views;
using ERP.Domain;

namespace CyroNor.PRIVERIO.Serialization.Parsers
{
    public class InvoiceProductTransactionSolmelioIOParser : BaseSolmelioIOParser
    {
        #region Methods: Public

        public static InvoiceProductTransactionObjectModel Encode(InvoiceProductTransactionItem entity)
        {
            if (entity == null)
            {
                return null;
            }
            // A missing DocumentDate is sent as today's date and a missing NetAmount as 0. The
            // customer name comes from CustomerName1 only.
            var objectModel = new InvoiceProductTransactionObjectModel()
            {
                documentNumber = entity.DocumentNumber,
                documentDate = entity.DocumentDate ?? System.DateTime.Today,
                invoiceNumber = entity.InvoiceNumber,
                invoiceDate = entity.InvoiceDate,
                netAmount = entity.NetAmount.GetValueOrDefault(),
                customerCode = entity.CustomerCode,
                customerName = entity.CustomerName1
            };

            return objectModel;
        }

        public static List<InvoiceProductTransactionObjectModel> EncodeMany(List<InvoiceProductTransactionItem> entities)
        {
            // A null or empty list gives null rather than an empty list, so callers must check for
            // null.
            if (entities == null || entities != null && !entities.Any())
            {
                return null;
            }
            var InvoiceProductTransactionObjectModels = new List<InvoiceProductTransactionObjectModel>();
            // ToList iterates over a copy of the list. Each row becomes one object model, in the
            // same order as the input.
            entities.ToList().ForEach(entity =>
            {
                InvoiceProductTransactionObjectModels.Add(new InvoiceProductTransactionObjectModel()
                {
                    documentNumber = entity.DocumentNumber,
                    documentDate = entity.DocumentDate ?? System.DateTime.Today,
                    invoiceNumber = entity.InvoiceNumber,
                    invoiceDate = entity.InvoiceDate,
                    netAmount = entity.NetAmount.GetValueOrDefault(),
                    customerCode = entity.CustomerCode,
                    customerName = entity.CustomerName1,
                });
            });
            return InvoiceProductTransactionObjectModels;
        }

        #endregion
    }
}
