/*
 * Pulls delivery notes out of a mailbox and turns each XML attachment into a ProductTransaction
 * built from existing database records. ImportInbounds reads the mailbox settings from
 * RenmeviaManager and downloads the matching messages. It writes every attachment into a fresh
 * temporary folder and hands each file path to CreateInbound, keeping the non-null results.
 * CreateInbound deserializes the file into the AlbaranCompra classes at the end of the file.
 * Inside one database context it then resolves the supplier, the purchase order rows, the pallet
 * types and the subjects the document refers to. Problems are reported through the errorAction
 * callback instead of being thrown, and a document with a header or line problem yields null and
 * is left out.
 */
using CyroNor.Components;
using ERP.Database;
using ERP.Domain.Helpers;
using ERP.Domain.Utilities.MathExtensions;
using MailKit.Security;
using MimeKit;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace CyroNor.Renmevia.Input
{
    public static class InboundImport
    {
        /// <summary>
        /// Returns null, not an empty list, when no sender or password is configured, so callers
        /// must tell that case apart from a mailbox with nothing to import. Otherwise each
        /// attachment of each downloaded message is processed in turn. The list holds only the
        /// transactions CreateInbound built; rejected files leave only their errorAction messages.
        /// </summary>
        public async static System.Threading.Tasks.Task<List<ProductTransaction>> ImportInbounds(int transactionTypeId, Action<string, bool> errorAction)
        {
            List<ProductTransaction> transactions = new List<ProductTransaction>();

            if (string.IsNullOrEmpty(RenmeviaManager.Sender) || string.IsNullOrEmpty(RenmeviaManager.Password)) return null;

            MailRepository mailRepository = new MailRepository(RenmeviaManager.POP, RenmeviaManager.PopPort, RenmeviaManager.Sender, RenmeviaManager.Password, RenmeviaManager.TenantId, RenmeviaManager.ClientId, RenmeviaManager.ClientSecret, RenmeviaManager.Scope, RenmeviaManager.GrantType);
            // Only messages matching MailSearchQuery are fetched, over a StartTls connection.
            List<MimeMessage> mensajes = await mailRepository.DownloadMessages(RenmeviaManager.MailSearchQuery, SecureSocketOptions.StartTls);

            // The file-time suffix gives each run its own folder. The folder and every file
            // written into it are removed after the message loop.
            DirectoryInfo folder = new DirectoryInfo(Path.Combine(Path.GetTempPath(), $"CyroNorRenmevia{DateTime.Now.ToFileTime()}"));
            folder.Create();
            foreach (MimeMessage message in mensajes)
            {
                foreach (MimeEntity attachment in message.Attachments)
                {
                    // When there is no Content-Disposition filename, the Content-Type name is used
                    // instead; an attachment with neither is rejected below as not valid.
                    string filename = attachment.ContentDisposition?.FileName ?? attachment.ContentType.Name ?? string.Empty;
                    // Path.GetFileName drops any directory part of the sent name, and the prefix
                    // test on the resolved full path keeps each written file inside the temporary
                    // folder. For example, a name of '..' survives GetFileName, resolves to the
                    // folder's parent and fails the test. The separator appended to the prefix is
                    // what makes the bare folder path, produced by an empty name, fail as well.
                    string pathFichero = Path.GetFullPath(Path.Combine(folder.FullName, Path.GetFileName(filename)));
                    string folderPrefix = folder.FullName.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                    if (!pathFichero.StartsWith(folderPrefix, StringComparison.OrdinalIgnoreCase))
                    {
                        errorAction("Renmevia: Nombre de adjunto no válido " + filename, false);
                        attachment.Dispose();
                        continue;
                    }
                    // File.Create overwrites an earlier attachment of the same name, which does
                    // not lose data here because each file is parsed right after it is written. An
                    // attached message (MessagePart) is written out whole, while other parts have
                    // their transfer encoding decoded so the file holds the attachment's own
                    // bytes.
                    using (FileStream fs = File.Create(pathFichero))
                    {
                        if (attachment is MessagePart)
                        {
                            var rfc822 = (MessagePart)attachment;
                            rfc822.Message.WriteTo(fs);
                        }
                        else
                        {
                            var part = (MimePart)attachment;
                            part.Content.DecodeTo(fs);
                        }
                    }
                    attachment.Dispose();

                    // The using block has already closed the file, so CreateInbound can open it
                    // for reading. A null result means the problem was already reported through
                    // errorAction.
                    ProductTransaction newTransaction = CreateInbound(pathFichero, transactionTypeId, errorAction);
                    if (newTransaction != null) transactions.Add(newTransaction);
                }
                message.Dispose();
            }
            folder.Delete(true);

            return transactions;
        }

        /// <summary>
        /// Builds one inbound transaction from a delivery-note XML file. The header comes from the
        /// supplier and the document header, there is one row per LineaAlbaran matched to an
        /// existing purchase order row, and there is a pair of pallet movements per footer pallet.
        /// A header or line problem reports with the flag false and returns null; pallet problems
        /// report with the flag true and only skip that pallet.
        /// </summary>
        public static ProductTransaction CreateInbound(string filename, int transactionTypeId, Action<string, bool> errorAction)
        {
            ProductTransaction transaction = new ProductTransaction();
            XmlSerializer serializer = new XmlSerializer(typeof(AlbaranCompra));
            FileInfo archivo = new FileInfo(filename);
            try
            {


                AlbaranCompra albaran;
                using (XmlReader reader = XmlReader.Create(filename))
                {
                    albaran = (AlbaranCompra)serializer.Deserialize(reader);
                    reader.Close();
                }

                // One context serves every lookup for the document, so the purchase order rows and
                // products read below are tracked by it until the method returns.
                using (ErpDatabaseContainer ctx = new ErpDatabaseContainer(ERP.Domain.DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
                {
                    //Proveedor
                    Supplier supplier = ctx.Suppliers.Where(x => !x.IsDeleted && x.Code == albaran.CabeceraAlbaran.CodigoProveedor).FirstOrDefault();
                    if (supplier == null)
                    {
                        errorAction("Renmevia: Proveedor inexistente " + albaran.CabeceraAlbaran.CodigoProveedor, false);
                        return null;
                    }
                    transaction.SupplierId = supplier.Id;
                    // When the supplier has no default plant the query yields null or 0, and
                    // IsNullOrZero then leaves PlantId at its default.
                    int? plantId = ctx.SuppliersPlants.Where(x => x.SupplierId == supplier.Id && !x.IsDeleted && x.IsDefault).Select(x => x.PlantId).FirstOrDefault();
                    if (!plantId.IsNullOrZero()) transaction.PlantId = plantId.Value;

                    // Payment, deadline, carriage, transport, discounts and currency come from the
                    // supplier record, not from the XML.
                    transaction.PaymentMethodId = supplier.PaymentMethodId;
                    transaction.DeadlineId = supplier.DeadlineId;
                    transaction.CarriageTypeId = supplier.CarriageTypeId;
                    transaction.TransportTypeId = supplier.TransportTypeId;
                    transaction.Discount1 = supplier.Discount1;
                    transaction.Discount2 = supplier.Discount2;
                    transaction.CurrencyId = supplier.CurrencyId;
                    transaction.UserId = 1;

                    // The most recent non-deleted rate by Date for the supplier's currency is
                    // used; a currency with no rate gets 0.
                    var exchangeRates = ctx.ExchangeRates.Where(x => !x.IsDeleted && x.CurrencyId == transaction.CurrencyId).OrderByDescending(x => x.Date);
                    if (exchangeRates.Any())
                    {
                        transaction.ExchangeRateValue = exchangeRates.First().ExchangeRateValue;
                    }
                    else
                    {
                        transaction.ExchangeRateValue = 0.0M;
                    }

                    //doc
                    transaction.DocumentNumber = albaran.CabeceraAlbaran.NumAlbaran;
                    if (string.IsNullOrWhiteSpace(transaction.DocumentNumber))
                    {
                        errorAction("Renmevia: " + archivo.Name + " - Numero Albaran vacío", false);
                        return null;
                    }
                    // DateTime.TryParse uses the current culture, so which Fecha formats are
                    // accepted depends on the machine's settings.
                    if (DateTime.TryParse(albaran.CabeceraAlbaran.Fecha, out DateTime fecha))
                    {
                        transaction.DocumentDate = fecha;
                    }
                    else
                    {
                        errorAction("Renmevia: " + archivo.Name + " - DocumentDate vacío / invalido", false);
                        return null;
                    }
                    transaction.IsDeleted = false;
                    transaction.IssueDate = null;
                    transaction.IssueDateTime = null;
                    transaction.TransactionTypeId = transactionTypeId;
                    transaction.StateId = 14;

                    //lineas
                    if (!albaran.LineaAlbaran.Any())
                    {
                        errorAction("Renmevia: " + archivo.Name + " - Líneas del documento no presentes", false);
                        return null;
                    }
                    int rowNumber = 1;
                    foreach (LineaAlbaran linea in albaran.LineaAlbaran)
                    {
                        ProductTransactionRow row = new ProductTransactionRow();
                        if (string.IsNullOrWhiteSpace(linea.NNumPedido))
                        {
                            errorAction("Renmevia: " + archivo.Name + " - pedido de compra no presentes", false);
                            return null;
                        }
                        if (string.IsNullOrWhiteSpace(linea.NReferencia))
                        {
                            errorAction("Renmevia: " + archivo.Name + " - Valor de campo NReferencia no válido", false);
                            return null;
                        }
                        string numLin = string.Empty;
                        int parsedRowNumber = 0;
                        // NReferencia carries both the order suffix and the line number. The part
                        // before the first '_' is split on '.', its first piece completes the
                        // purchase order number and its second piece is the row number. For
                        // NNumPedido '1200' and NReferencia '7.3_9', documentNumber is '1200-7'
                        // and parsedRowNumber is 3. In a reference such as '7_3.9', where the '.'
                        // follows the '_', there is no second piece, and the index throws into the
                        // general error.
                        if (linea.NReferencia.Contains("_") && linea.NReferencia.Contains("."))
                        {
                            numLin = linea.NReferencia.Split('_')[0].Split('.')[1];
                        }
                        else
                        {
                            errorAction("Renmevia: " + archivo.Name + " - Id de línea no válido", false);
                            return null;
                        }
                        // A non-numeric line piece leaves parsedRowNumber at 0, and the lookup
                        // then searches for row number 0.
                        if (int.TryParse(numLin, out int lineNumber)) parsedRowNumber = lineNumber;
                        string documentNumber = linea.NNumPedido + "-" + linea.NReferencia.Split('_')[0].Split('.')[0];
                        // Include loads PurchaseOrder and Product together with the row, because
                        // the deposit and all the product data below are read from them.
                        PurchaseOrderRow pendingLine = ctx.PurchaseOrderRows.Include("PurchaseOrder").Include("Product")
                            .Where(x => !x.IsDeleted && x.PurchaseOrder.DocumentNumber == documentNumber && x.RowNumber == parsedRowNumber).FirstOrDefault();
                        if (pendingLine == null)
                        {
                            errorAction($"Renmevia: {archivo.Name} - linea inexistente / no encontrada ({documentNumber}.{parsedRowNumber})", false);
                            return null;
                        }
                        else
                        {
                            // Each line overwrites DepositId, so the transaction keeps the deposit
                            // of the last line's purchase order. The pallet warehouse subject
                            // below is looked up with that value.
                            transaction.DepositId = pendingLine.PurchaseOrder.DepositId;

                            row.PurchaseOrderRowId = pendingLine.Id;
                            row.ProductionOrderRowId = pendingLine.ProductionOrderRowId;
                            // This RowNumber is the transaction's own numbering, from 1 in XML
                            // order, and is independent of the purchase order row number used for
                            // the match.
                            row.RowNumber = rowNumber++;
                            row.ProductCategoryId = pendingLine.Product.ProductCategoryId;
                            row.Product = pendingLine.Product;
                            // Any non-zero Finalizada marks both the new row and the tracked
                            // purchase order row as closed.
                            row.IsClosed = linea.Finalizada != 0;
                            pendingLine.IsClosed = linea.Finalizada != 0;

                            row.IsDeleted = false;
                            row.Description1 = pendingLine.Product.Description1;
                            row.Description2 = pendingLine.Product.Description2;
                            row.Description3 = pendingLine.Product.Description3;
                            // Missing product dimensions become 0 so that the unit conversions
                            // below receive a value.
                            row.Dimension1 = pendingLine.Product.Dimension1 ?? 0.0m;
                            row.Dimension2 = pendingLine.Product.Dimension2 ?? 0.0m;
                            row.Dimension3 = pendingLine.Product.Dimension3 ?? 0.0m;
                            row.Grammage = pendingLine.Product.Grammage;
                            row.VatId = pendingLine.Product.VatId;
                            row.MainMeasureUnitId = pendingLine.MainMeasureUnitId;
                            row.AlternativeMeasureUnitId = pendingLine.AlternativeMeasureUnitId;
                            row.InvoiceMeasureUnitId = pendingLine.InvoiceMeasureUnitId;
                            row.ValuePerUnit = pendingLine.ValuePerUnit;
                            row.InvoiceValuePerUnit = pendingLine.InvoiceValuePerUnit;
                            row.IsSuspended = true;
                            if (!string.IsNullOrWhiteSpace(linea.CertFSC))
                            {
                                // A certification code that matches no record leaves
                                // CertificationId unset instead of failing the line.
                                int? id = ctx.Certifications.Where(x => x.Code == linea.CertFSC).Select(x => x.Id).FirstOrDefault();
                                if (!id.IsNullOrZero()) row.CertificationId = id;
                            }

                            // Unidades is taken as the main-unit quantity; the alternative and
                            // invoice quantities are derived from it using the product's
                            // dimensions and grammage. The out values are stored whatever
                            // TryConvert returns. InvoiceMeasureUnitId.Value throws when the order
                            // row has no invoice unit, which ends in the general error.
                            row.MainQuantity = linea.Unidades;
                            MeasureUnitsHelpers.TryConvert(row.ProductId, row.MainMeasureUnitId, row.AlternativeMeasureUnitId, row.Dimension1, row.Dimension2, row.Grammage ?? 0.0M, row.MainQuantity, out decimal altQuantity);
                            row.AlternativeQuantity = altQuantity;

                            MeasureUnitsHelpers.TryConvert(row.ProductId, row.MainMeasureUnitId, row.InvoiceMeasureUnitId.Value, row.Dimension1, row.Dimension2, row.Grammage ?? 0.0M, row.MainQuantity, out decimal invoiceQuantity);
                            row.InvoiceQuantity = invoiceQuantity;

                            transaction.ProductTransactionRows.Add(row);
                        }

                    }
                    //palets
                    if (albaran.PieAlbaran?.Palets?.Any() == true)
                    {
                        List<Palets> palets = new List<Palets>(albaran.PieAlbaran.Palets);
                        foreach (Palets pallet in palets)
                        {
                            // Each pallet produces a negative movement against the supplier's
                            // subject and a matching positive one against the deposit's subject.
                            // For example, UnidadesPalet 4 gives -4 and +4.
                            PalletMovement palletMovement = new PalletMovement();
                            palletMovement.ProductTransactionId = transaction.Id;
                            palletMovement.Quantity = pallet.UnidadesPalet * -1;
                            palletMovement.IsDeleted = false;

                            // Only non-deleted pallet types flagged IsFromSupplier can match
                            // Cod_Palet, and the type needs at least one detail. The movement's
                            // product is the non-deleted detail with the lowest Sequence.
                            PalletType type = ctx.PalletTypes.Include("PalletTypeDetails").Where(x => !x.IsDeleted && x.Code == pallet.Cod_Palet && x.IsFromSupplier).FirstOrDefault();
                            if (type == null)
                            {
                                errorAction("Renmevia: " + archivo.Name + " - Tipo de pallet inexistente / no encontrado (" + pallet.Cod_Palet + ")", true);
                                continue;
                            }
                            if (!type.PalletTypeDetails.Any())
                            {
                                errorAction("Renmevia: " + archivo.Name + " - Producto de pallet inexistente / no encontrado (" + pallet.Cod_Palet + ")", true);
                                continue;
                            }
                            palletMovement.ProductId = type.PalletTypeDetails.Where(x => !x.IsDeleted).OrderBy(x => x.Sequence).Select(x => x.ProductId).FirstOrDefault();

                            // Subjects point to records through a table id plus a record id, so
                            // the supplier's subject is found after resolving the id of the
                            // 'Supplier' table entry. These lookups repeat for every pallet. A
                            // missing subject gives 0, which IsNullOrZero catches after the cast
                            // to int?.
                            int supplierTableId = ctx.Tables.Where(x => x.EntityName == "Supplier").Select(x => x.Id).FirstOrDefault();
                            int supplierSubjectId = ctx.Subjects.Where(x => !x.IsDeleted && x.TableId == supplierTableId && x.TableRecordId == supplier.Id).Select(x => x.Id).FirstOrDefault();
                            if (((int?)supplierSubjectId).IsNullOrZero())
                            {
                                errorAction("Renmevia: " + archivo.Name + " - Sujeto inexistente / no encontrado (Renmevia)", true);
                                continue;
                            }
                            palletMovement.SubjectId = supplierSubjectId;

                            PalletMovement warehouseMovement = new PalletMovement();
                            warehouseMovement.ProductTransactionId = transaction.Id;
                            warehouseMovement.ProductId = type.PalletTypeDetails.Where(x => !x.IsDeleted).OrderBy(x => x.Sequence).Select(x => x.ProductId).FirstOrDefault();
                            warehouseMovement.Quantity = pallet.UnidadesPalet;
                            warehouseMovement.IsDeleted = false;

                            // The warehouse side resolves the 'Deposit' table entry and uses the
                            // DepositId taken from the last matched line.
                            int depositTableId = ctx.Tables.Where(x => x.EntityName == "Deposit").Select(x => x.Id).FirstOrDefault();
                            int depositSubjectId = ctx.Subjects.Where(x => !x.IsDeleted && x.TableId == depositTableId && x.TableRecordId == transaction.DepositId).Select(x => x.Id).FirstOrDefault();
                            if (((int?)depositSubjectId).IsNullOrZero())
                            {
                                errorAction("Renmevia: " + archivo.Name + " - Sujeto inexistente / no encontrado (Almacen)", true);
                                continue;
                            }
                            warehouseMovement.SubjectId = depositSubjectId;
                            // Both sides of the pallet are added together, or neither.
                            transaction.PalletMovements.Add(palletMovement);
                            transaction.PalletMovements.Add(warehouseMovement);
                        }
                    }
                }
                
                return transaction;

            }
            catch (System.Exception ex)
            {
                // Any exception in parsing or in the lookups, including malformed XML and failed
                // index or Value accesses, is reported with its message and turns the whole
                // document into null.
                errorAction("Renmevia: Error General, " + ex.Message, false);
                return null;
            }
        }
    }


    #region ClasesXMLDE
    /// <summary>
    /// Header of the delivery note. Fecha is kept as text here and only parsed by CreateInbound.
    /// </summary>
    [XmlRoot(ElementName = "CabeceraAlbaran")]
    public class CabeceraAlbaran
    {

        [XmlElement(ElementName = "CodigoProveedor")]
        public string CodigoProveedor;

        [XmlElement(ElementName = "NumAlbaran")]
        public string NumAlbaran;

        [XmlElement(ElementName = "Fecha")]
        public string Fecha;
    }

    /// <summary>
    /// One delivery-note line. NReferencia encodes the purchase order suffix and row number as
    /// parsed in CreateInbound, and a non-zero Finalizada closes the line.
    /// </summary>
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
        /// Unidades and Finalizada are ints, so a non-integer value in the XML makes Deserialize
        /// throw and the document ends in the general error.
        /// </summary>
        [XmlElement(ElementName = "Unidades")]
        public int Unidades;

        [XmlElement(ElementName = "Finalizada")]
        public int Finalizada;

        [XmlElement(ElementName = "CertFSC")]
        public string CertFSC;
    }

    /// <summary>
    /// One pallet entry: Cod_Palet selects the pallet type and UnidadesPalet gives the count moved.
    /// </summary>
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
        /// With XmlElement on a list, the entries appear as repeated Palets elements directly
        /// inside PieAlbaran, with no wrapping element.
        /// </summary>
        [XmlElement(ElementName = "Palets")]
        public List<Palets> Palets;
    }

    /// <summary>
    /// Root of the deserialized file. Its element must be named AlbaranCompra and holds the header,
    /// the line elements and a footer that the import treats as optional.
    /// </summary>
    [XmlRoot(ElementName = "AlbaranCompra")]
    public class AlbaranCompra
    {

        [XmlElement(ElementName = "CabeceraAlbaran")]
        public CabeceraAlbaran CabeceraAlbaran;

        /// <summary>
        /// Lines are likewise repeated LineaAlbaran elements directly under the root, and each one
        /// becomes a transaction row in XML order.
        /// </summary>
        [XmlElement(ElementName = "LineaAlbaran")]
        public List<LineaAlbaran> LineaAlbaran;

        [XmlElement(ElementName = "PieAlbaran")]
        public PieAlbaran PieAlbaran;
    }
    #endregion
}
