/*
 * Downloads recent matching mail through MailRepository and writes each attachment to a fresh
 * temporary folder. Each file is deserialized as an AlbaranCompra XML document and turned into an
 * unsaved inbound ProductTransaction. CreateInbound looks up the supplier, purchase order rows,
 * certifications, pallet types and subjects in the database and copies their values onto the new
 * transaction and its rows. Problems are reported through errorAction instead of being thrown: a
 * false flag comes with a message that rejects the whole file, and a true flag with one that only
 * skips a pallet line. The XML classes at the end map element names one to one onto public fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using MailKit.Security;
using MimeKit;
using CyroNor.Components;
using CyroNor.Cydavan;
using ERP.Database;
using ERP.Domain.Utilities.MathExtensions;
using ERP.Domain.Helpers;

namespace CyroNor.CydaVan.Input
{
    public static class InboundImport
    {
        /// <summary>
        /// Returns null, not an empty list, when the mailbox login is missing. Otherwise it returns
        /// one transaction for each attachment that CreateInbound accepts, in message order and
        /// then attachment order.
        /// </summary>
        public static async System.Threading.Tasks.Task<List<ProductTransaction>> ImportInbounds(int transactionTypeId, Action<string, bool> errorAction)
        {
            List<ProductTransaction> transactions = new List<ProductTransaction>();

            if (string.IsNullOrEmpty(CydavanManager.Sender) || string.IsNullOrEmpty(CydavanManager.Password))
            {
                return null;
            }

            MailRepository mailRepository = new MailRepository(CydavanManager.POP, CydavanManager.PopPort, CydavanManager.Sender, CydavanManager.Password, CydavanManager.TenantId, CydavanManager.ClientId, CydavanManager.ClientSecret, CydavanManager.Scope, CydavanManager.GrantType);

            // Every message matching the shared search query is downloaded before any file is
            // written.
            List<MimeMessage> messages = await mailRepository.DownloadMessages(CydavanManager.MailSearchQuery, SecureSocketOptions.StartTls);
            // The folder name is the temp path plus the current time as a file time, so two runs
            // share a folder only if they start in the same tick.
            DirectoryInfo directoryInfo = new DirectoryInfo(Path.Combine(Path.GetTempPath(), string.Format("CyroNorCydaVan{0}", DateTime.Now.ToFileTime())));

            // The folder is created once for the whole run and removed with all its contents after
            // every message has been processed.
            directoryInfo.Create();
            foreach (MimeMessage message in messages)
            {
                foreach (MimeEntity attachment in message.Attachments)
                {
                    // The name comes from Content-Disposition, falling back to the Content-Type
                    // name, and Path.GetFileName strips any directory part the sender supplied;
                    // e.g. "../../x.xml" becomes "x.xml".
                    string filename = Path.GetFileName(attachment.ContentDisposition?.FileName ?? attachment.ContentType.Name);

                    // An attachment with no usable name is released and skipped, because "." and
                    // ".." would resolve to the folder itself or to its parent.
                    if (string.IsNullOrEmpty(filename) || filename == "." || filename == "..")
                    {
                        attachment.Dispose();
                        continue;
                    }
                    string completeFilename = System.IO.Path.Combine(directoryInfo.FullName, filename);

                    // The resolved full path must lie strictly inside the temp folder. The
                    // comparison is case-insensitive and appends a trailing separator, so a
                    // sibling folder whose name only starts with the same text does not pass.
                    if (!Path.GetFullPath(completeFilename).StartsWith(directoryInfo.FullName.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                    {
                        attachment.Dispose();
                        continue;
                    }

                    ProductTransaction newTransaction = null;
                    // File.Create overwrites an existing file, so two attachments with the same
                    // name replace each other; each one is parsed right after it is written.
                    using (FileStream stream = File.Create(completeFilename))
                    {
                        // A forwarded message attachment is written out whole as MIME text. Any
                        // other part has its transfer encoding, such as base64, decoded so that
                        // the file holds the raw bytes.
                        if (attachment is MessagePart)
                        {
                            MessagePart rfc822 = (MessagePart)attachment;

                            rfc822.Message.WriteTo(stream);
                        }
                        else
                        {
                            MimePart part = (MimePart)attachment;

                            part.Content.DecodeTo(stream);
                        }
                    }
                    // The attachment is released before parsing; from here on only the file on
                    // disk is read.
                    attachment.Dispose();
                    // CreateInbound reports its own failures and returns null, so a bad file is
                    // dropped without stopping the remaining attachments.
                    newTransaction = CreateInbound(completeFilename, transactionTypeId, errorAction);
                    if (newTransaction != null)
                    {
                        transactions.Add(newTransaction);
                    }
                }
                message.Dispose();
            }
            directoryInfo.Delete(true);
            return transactions;
        }

        /// <summary>
        /// Builds one inbound transaction from one XML file without saving anything; the context is
        /// disposed when the using block ends. Any exception, including malformed XML, is reported
        /// as a general error and yields null.
        /// </summary>
        public static ProductTransaction CreateInbound(string filename, int transactionTypeId, Action<string, bool> errorAction)
        {
            ProductTransaction newInbound = new ProductTransaction();
            AlbaranCompra albaranCompra;
            XmlSerializer deserializer = new XmlSerializer(typeof(AlbaranCompra));
            FileInfo info = new FileInfo(filename);

            try
            {
                // XmlReader.Create opens the file from its path. If the root element is not
                // AlbaranCompra, Deserialize throws and the catch turns that into a general error.
                using (XmlReader reader = XmlReader.Create(filename))
                {
                    albaranCompra = (AlbaranCompra)deserializer.Deserialize(reader);
                }
                using (ERP.Database.ErpDatabaseContainer context = new ERP.Database.ErpDatabaseContainer(ERP.Domain.DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
                {
                    // The supplier is matched by its code against CodigoProveedor among
                    // non-deleted suppliers. A missing header element leaves CabeceraAlbaran null,
                    // and the resulting exception ends in the general error.
                    Supplier supplier = context.Suppliers.Where(x => !x.IsDeleted && x.Code == albaranCompra.CabeceraAlbaran.CodigoProveedor).FirstOrDefault();

                    if (supplier == null)
                    {
                        errorAction("Cydavan: Proveedor inexistente " + albaranCompra.CabeceraAlbaran.CodigoProveedor, false);
                        return null;
                    }
                    newInbound.SupplierId = supplier.Id;

                    // The default supplier plant is optional; when IsNullOrZero holds, PlantId is
                    // left untouched.
                    int? plantId = context.SuppliersPlants.Where(x => x.SupplierId == supplier.Id && !x.IsDeleted && x.IsDefault).Select(x => x.PlantId).FirstOrDefault();

                    if (!plantId.IsNullOrZero())
                    {
                        newInbound.PlantId = plantId.Value;
                    }
                    // Commercial terms are copied from the supplier record, not from the purchase
                    // order.
                    newInbound.PaymentMethodId = supplier.PaymentMethodId;
                    newInbound.DeadlineId = supplier.DeadlineId;
                    newInbound.CarriageTypeId = supplier.CarriageTypeId;
                    newInbound.TransportTypeId = supplier.TransportTypeId;
                    newInbound.Discount1 = supplier.Discount1;
                    newInbound.Discount2 = supplier.Discount2;
                    newInbound.CurrencyId = supplier.CurrencyId;
                    newInbound.UserId = 1;

                    // Rates are ordered newest date first, so First() picks the latest rate for
                    // the supplier's currency; with no rate at all the value is set to 0.
                    IQueryable<ExchangeRate> currencyExchange = context.ExchangeRates.Where(x => !x.IsDeleted && x.CurrencyId == newInbound.CurrencyId).OrderByDescending(x => x.Date);

                    if (currencyExchange.Any())
                    {
                        newInbound.ExchangeRateValue = currencyExchange.First().ExchangeRateValue;
                    }
                    else
                    {
                        newInbound.ExchangeRateValue = 0;
                    }
                    newInbound.DocumentNumber = albaranCompra.CabeceraAlbaran.NumAlbaran;

                    if (string.IsNullOrWhiteSpace(newInbound.DocumentNumber))
                    {
                        errorAction("Cydavan: " + info.Name + " - Numero Albaran vacío", false);
                        return null;
                    }
                    // Fecha is parsed with DateTime.TryParse under the current culture, so the
                    // order of day and month depends on the machine's culture settings.
                    if (DateTime.TryParse(albaranCompra.CabeceraAlbaran.Fecha, out DateTime documentDate))
                    {
                        newInbound.DocumentDate = documentDate;
                    }
                    else
                    {
                        errorAction("Cydavan: " + info.Name + " - DocumentDate vacío / invalido", false);
                        return null;
                    }
                    newInbound.IsDeleted = false;
                    newInbound.IssueDate = null;
                    newInbound.IssueDateTime = null;
                    newInbound.TransactionTypeId = transactionTypeId;
                    newInbound.StateId = 14;

                    // A document without lines is rejected before any row is built.
                    if (!albaranCompra.LineaAlbaran.Any())
                    {
                        errorAction("Cydavan: " + info.Name + " - Líneas del documento no presentes", false);
                        return null;
                    }
                    // Rows are numbered 1, 2, 3 in document order, independent of the purchase
                    // order row numbers used for matching.
                    int counter = 1;
                    foreach (LineaAlbaran linea in albaranCompra.LineaAlbaran)
                    {
                        ProductTransactionRow newProductTransactionRow = new ProductTransactionRow();

                        if (string.IsNullOrWhiteSpace(linea.NNumPedido))
                        {
                            errorAction("Cydavan: " + info.Name + " - pedido de compra no presentes", false);
                            return null;
                        }
                        if (string.IsNullOrWhiteSpace(linea.NReferencia))
                        {
                            errorAction("Cydavan: " + info.Name + " - Valor de campo NReferencia no válido", false);
                            return null;
                        }
                        // Only the text before the first dot of NNumPedido is used as the purchase
                        // order number; e.g. "4512.3" looks up order "4512", and a value without a
                        // dot is used whole.
                        string[] values = linea.NNumPedido.Split('.');
                        string documentnumber = values[0];
                        string rowNumberString = string.Empty;
                        var parsedRowNumber = 0;

                        // The purchase order row number comes from NReferencia: the part before
                        // the first underscore must contain a dot, and the text after that first
                        // dot is the row. For example "4512.7_A" gives "7". Without both markers
                        // the file is rejected.
                        if (linea.NReferencia.Contains("_") && linea.NReferencia.Split('_')[0].Contains("."))
                        {
                            rowNumberString = linea.NReferencia.Split('_')[0].Split('.')[1];
                        }
                        else
                        {
                            errorAction("Cydavan: " + info.Name + " - Id de línea no válido", false);
                            return null;
                        }
                        // If that text is not an integer, parsedRowNumber stays 0 and the lookup
                        // below searches for row 0.
                        if (int.TryParse(rowNumberString, out int rowNumber))
                        {
                            parsedRowNumber = rowNumber;
                        }
                        // Matches a non-deleted row by order number and row number; PurchaseOrder
                        // and Product are loaded eagerly because both are read below. If several
                        // rows match, FirstOrDefault takes whichever one the database returns
                        // first.
                        PurchaseOrderRow purchaseOrderRow = context.PurchaseOrderRows.Include("PurchaseOrder").Include("Product").Where(x => !x.IsDeleted && x.PurchaseOrder.DocumentNumber == documentnumber && x.RowNumber == parsedRowNumber).FirstOrDefault();

                        if (purchaseOrderRow == null)
                        {
                            errorAction("Cydavan: " + info.Name + " - linea inexistente / no encontrada (" + documentnumber + ")", false);
                            return null;
                        }

                        // Each matched line overwrites DepositId, so the transaction ends up with
                        // the deposit of the last line's purchase order.
                        newInbound.DepositId = purchaseOrderRow.PurchaseOrder.DepositId;
                        newProductTransactionRow.PurchaseOrderRowId = purchaseOrderRow.Id;
                        newProductTransactionRow.ProductionOrderRowId = purchaseOrderRow.ProductionOrderRowId;
                        newProductTransactionRow.RowNumber = counter;
                        counter++;
                        newProductTransactionRow.ProductCategoryId = purchaseOrderRow.Product.ProductCategoryId;
                        newProductTransactionRow.Product = purchaseOrderRow.Product;
                        // Any nonzero Finalizada closes both the new row and the tracked purchase
                        // order row; this context is not saved here.
                        newProductTransactionRow.IsClosed = linea.Finalizada != 0;
                        purchaseOrderRow.IsClosed = linea.Finalizada != 0;
                        newProductTransactionRow.IsDeleted = false;
                        newProductTransactionRow.Description1 = purchaseOrderRow.Product.Description1;
                        newProductTransactionRow.Description2 = purchaseOrderRow.Product.Description2;
                        newProductTransactionRow.Description3 = purchaseOrderRow.Product.Description3;
                        newProductTransactionRow.Dimension1 = purchaseOrderRow.Product.Dimension1 ?? 0;
                        newProductTransactionRow.Dimension2 = purchaseOrderRow.Product.Dimension2 ?? 0;
                        newProductTransactionRow.Dimension3 = purchaseOrderRow.Product.Dimension3 ?? 0;
                        newProductTransactionRow.Grammage = purchaseOrderRow.Product.Grammage;
                        newProductTransactionRow.VatId = purchaseOrderRow.Product.VatId;
                        newProductTransactionRow.MainMeasureUnitId = purchaseOrderRow.MainMeasureUnitId;
                        newProductTransactionRow.AlternativeMeasureUnitId = purchaseOrderRow.AlternativeMeasureUnitId;
                        newProductTransactionRow.InvoiceMeasureUnitId = purchaseOrderRow.InvoiceMeasureUnitId;
                        newProductTransactionRow.ValuePerUnit = purchaseOrderRow.ValuePerUnit;
                        newProductTransactionRow.InvoiceValuePerUnit = purchaseOrderRow.InvoiceValuePerUnit;
                        newProductTransactionRow.IsSuspended = true;

                        // An FSC code on the line is looked up by certification code. When no
                        // certification is found, or the line has no code, the purchase order
                        // row's certification is used instead.
                        if (!string.IsNullOrWhiteSpace(linea.CertFSC))
                        {
                            int? certificationId = context.Certifications.Where(x => x.Code == linea.CertFSC).Select(x => x.Id).FirstOrDefault();

                            if (!certificationId.IsNullOrZero())
                            {
                                newProductTransactionRow.CertificationId = certificationId;
                            }
                        }
                        newProductTransactionRow.MainQuantity = linea.Unidades;
                        // The alternative and invoice quantities are derived from Unidades through
                        // MeasureUnitsHelpers.TryConvert, using the first two dimensions and the
                        // grammage (0 when absent).
                        MeasureUnitsHelpers.TryConvert(newProductTransactionRow.ProductId, newProductTransactionRow.MainMeasureUnitId, newProductTransactionRow.AlternativeMeasureUnitId, newProductTransactionRow.Dimension1, newProductTransactionRow.Dimension2, newProductTransactionRow.Grammage.GetValueOrDefault(), newProductTransactionRow.MainQuantity, out decimal convertedValue);
                        newProductTransactionRow.AlternativeQuantity = convertedValue;
                        // InvoiceMeasureUnitId is nullable here. Value throws when it is null,
                        // which ends in the general error and rejects the file.
                        MeasureUnitsHelpers.TryConvert(newProductTransactionRow.ProductId, newProductTransactionRow.MainMeasureUnitId, newProductTransactionRow.InvoiceMeasureUnitId.Value, newProductTransactionRow.Dimension1, newProductTransactionRow.Dimension2, newProductTransactionRow.Grammage.GetValueOrDefault(), newProductTransactionRow.MainQuantity, out decimal invoiceQuantity);
                        newProductTransactionRow.InvoiceQuantity = invoiceQuantity;

                        if (newProductTransactionRow.CertificationId.IsNullOrZero())
                        {
                            newProductTransactionRow.CertificationId = purchaseOrderRow.CertificationId;
                        }
                        newInbound.ProductTransactionRows.Add(newProductTransactionRow);
                    }
                    // A receipt without PieAlbaran or its Palets list has no pallet movements.
                    if (albaranCompra.PieAlbaran?.Palets?.Any() == true)
                    {
                        List<Palets> paletlines = new List<Palets>(albaranCompra.PieAlbaran.Palets);

                        // Each pallet line gives a pair of movements: minus the units for the
                        // supplier and plus the same units for the deposit. A pallet is added only
                        // with both, so a skipped one leaves no movement.
                        foreach (Palets pallet in paletlines)
                        {
                            PalletMovement palletMovement = new PalletMovement();

                            palletMovement.ProductTransactionId = newInbound.Id;
                            // The supplier-side movement carries the negative count; e.g.
                            // UnidadesPalet 12 gives -12 here and +12 for the deposit movement
                            // below.
                            palletMovement.Quantity = pallet.UnidadesPalet * -1;
                            palletMovement.IsDeleted = false;

                            // Only pallet types flagged as coming from the supplier match
                            // Cod_Palet; their details are loaded eagerly for the product lookup.
                            PalletType palletType = context.PalletTypes.Include("PalletTypeDetails").Where(x => !x.IsDeleted && x.Code == pallet.Cod_Palet && x.IsFromSupplier).FirstOrDefault();

                            if (palletType == null)
                            {
                                errorAction("Cydavan: " + info.Name + " - Tipo de pallet inexistente / no encontrado (" + pallet.Cod_Palet + ")", true);
                                continue;
                            }
                            if (!palletType.PalletTypeDetails.Any())
                            {
                                errorAction("Cydavan: " + info.Name + " - Producto de pallet inexistente / no encontrado (" + pallet.Cod_Palet + ")", true);
                                continue;
                            }
                            // The pallet product is the non-deleted detail with the lowest
                            // Sequence. If every detail is deleted, this yields the default value.
                            palletMovement.ProductId = palletType.PalletTypeDetails.Where(x => !x.IsDeleted).OrderBy(x => x.Sequence).Select(x => x.ProductId).FirstOrDefault();

                            // Subjects point to a record through a table id and a record id; this
                            // pair of queries finds the subject for the supplier. The lookup runs
                            // again for every pallet line.
                            int supplierTableId = context.Tables.Where(x => x.EntityName == "Supplier").Select(x => x.Id).FirstOrDefault();
                            int subjectId = context.Subjects.Where(x => !x.IsDeleted && x.TableId == supplierTableId && x.TableRecordId == supplier.Id).Select(x => x.Id).FirstOrDefault();

                            if (subjectId == 0)
                            {
                                errorAction("Cydavan: " + info.Name + " - Sujeto inexistente / no encontrado (Cydavan)", true);
                                continue;
                            }
                            palletMovement.SubjectId = subjectId;

                            PalletMovement warehouseMovement = new PalletMovement();
                            warehouseMovement.ProductTransactionId = newInbound.Id;
                            warehouseMovement.ProductId = palletType.PalletTypeDetails.Where(x => !x.IsDeleted).OrderBy(x => x.Sequence).Select(x => x.ProductId).FirstOrDefault();
                            warehouseMovement.Quantity = pallet.UnidadesPalet;
                            warehouseMovement.IsDeleted = false;

                            // Same lookup for the deposit taken from the last matched purchase
                            // order row.
                            int depositTableId = context.Tables.Where(x => x.EntityName == "Deposit").Select(x => x.Id).FirstOrDefault();
                            int depositSubjectId = context.Subjects.Where(x => !x.IsDeleted && x.TableId == depositTableId && x.TableRecordId == newInbound.DepositId).Select(x => x.Id).FirstOrDefault();

                            if (depositSubjectId == 0)
                            {
                                errorAction("Cydavan: " + info.Name + " - Sujeto inexistente / no encontrado (Almacen)", true);
                               
                                continue;
                            }
                            warehouseMovement.SubjectId = depositSubjectId;
                            newInbound.PalletMovements.Add(palletMovement);
                            newInbound.PalletMovements.Add(warehouseMovement);
                        }
                    }
                }
                // Returned unsaved; pallet lines skipped above do not prevent this.
                return newInbound;
            }
            catch (Exception e)
            {
                // Catches every exception, including XML and database errors, and reports only its
                // message.
                errorAction("Cydavan: Error General, " + e.Message, false);
                return null;
            }
        }
    }

    /// <summary>
    /// Each public field in these mapping types binds to the child element of the same name.
    /// XmlSerializer ignores elements not listed here.
    /// </summary>
    [XmlRoot(ElementName = "CabeceraAlbaran")]
    public class CabeceraAlbaran
    {

        [XmlElement(ElementName = "CodigoProveedor")]
        public string CodigoProveedor;

        [XmlElement(ElementName = "NumAlbaran")]
        public string NumAlbaran;

        /// <summary>
        /// Kept as text here and parsed later in CreateInbound.
        /// </summary>
        [XmlElement(ElementName = "Fecha")]
        public string Fecha;
    }

    [XmlRoot(ElementName = "LineaAlbaran")]
    public class LineaAlbaran
    {

        [XmlElement(ElementName = "NNumPedido")]
        public string NNumPedido;

        [XmlElement(ElementName = "NReferencia")]
        public string NReferencia;

        [XmlElement(ElementName = "SReferencia")]
        public string SReferencia;

        /// <summary>
        /// Unidades and Finalizada are integers, so a non-integer value makes Deserialize throw,
        /// which rejects the file.
        /// </summary>
        [XmlElement(ElementName = "Unidades")]
        public int Unidades;

        [XmlElement(ElementName = "Finalizada")]
        public int Finalizada;

        [XmlElement(ElementName = "CertFSC")]
        public string CertFSC;
    }

    [XmlRoot(ElementName = "Palets")]
    public class Palets
    {

        [XmlElement(ElementName = "Cod_Palet")]
        public string Cod_Palet;

        [XmlElement(ElementName = "Palet")]
        public string Palet;

        [XmlElement(ElementName = "UnidadesPalet")]
        public int UnidadesPalet;
    }

    [XmlRoot(ElementName = "PieAlbaran")]
    public class PieAlbaran
    {

        /// <summary>
        /// XmlElement on a list flattens it, so the Palets elements repeat directly under
        /// PieAlbaran with no wrapper element.
        /// </summary>
        [XmlElement(ElementName = "Palets")]
        public List<Palets> Palets;
    }

    [XmlRoot(ElementName = "AlbaranCompra")]
    public class AlbaranCompra
    {

        [XmlElement(ElementName = "CabeceraAlbaran")]
        public CabeceraAlbaran CabeceraAlbaran;

        /// <summary>
        /// Likewise, each LineaAlbaran element appears directly under the root with no wrapper.
        /// </summary>
        [XmlElement(ElementName = "LineaAlbaran")]
        public List<LineaAlbaran> LineaAlbaran;

        [XmlElement(ElementName = "PieAlbaran")]
        public PieAlbaran PieAlbaran;
    }
}
