/*
 * Turns one purchase order into a sheet-order XML file and mails it as an attachment. SendEmail
 * calls _createXML, which loads the order with its rows and finds a BOM (or product sheet detail)
 * for each row. It maps each row to a LineaPedido and serializes the result to the temp folder,
 * returning the path, or an empty string after recording messages in errors. Only a non-blank path
 * leads to building the mail with _buildEmail and sending it through a MailSender configured from
 * RenmeviaManager settings. The caller gets the send result and any error messages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ERP.Database;
using ERP.Domain.Components;
using ERP.Domain.DatabaseContextManager;
using ERP.Domain.Utilities.MathExtensions;
using System.Xml;
using System.Xml.Serialization;
using System.Net.Mail;
using System.Text;

namespace CyroNor.Renmevia.Output
{
    public static class SendPurchaseOrder
    {
        /// <summary>
        /// Item1 is true only when the XML was written and the sender reported success. Item2 holds
        /// the messages from building the XML and is empty when that succeeded. recipients is
        /// passed unchanged to the email.
        /// </summary>
        public static Tuple<bool, List<string>> SendEmail(int purchaseOrderId, List<string> recipients = null)
        {
            var filePath = _createXML(purchaseOrderId, out var errors);

            // An empty path is _createXML's failure signal; errors already explains it, so no mail
            // is sent.
            if (!string.IsNullOrWhiteSpace(filePath))
            {
                // Every mail setting, including the client credential values, is read from
                // configuration at this point.
                var sender = new MailSender(RenmeviaManager.Sender, RenmeviaManager.SMTP, RenmeviaManager.Port, RenmeviaManager.User, RenmeviaManager.Password, RenmeviaManager.IsSSLEnabled, RenmeviaManager.TenantId, RenmeviaManager.ClientId, RenmeviaManager.ClientSecret, RenmeviaManager.Scope, RenmeviaManager.GrantType);

                var email = _buildEmail(recipients, filePath);

                return new Tuple<bool, List<string>>(sender.Send(email), errors);
            }
            else
                return new Tuple<bool, List<string>>(false, errors);
        }

        /// <summary>
        /// Returns either the full path of the written file with errors empty, or an empty string
        /// with at least one message in errors. Every failure inside becomes an exception that the
        /// catch block turns into a message, including a missing order.
        /// </summary>
        static string _createXML(int purchaseOrderId, out List<string> errors)
        {
            using (var container = new ErpDatabaseContainer(ConnectionStringsManager.SelectedConnectionString))
            {
                // Assigned before the try, so the out parameter is set on every return path,
                // including the catch.
                errors = new List<string>();

                try
                {
                    // buscamos el encargo de compras
                    var purchaseOrder = container.PurchaseOrders.Include("Supplier.Certification")
                                                                .Include("Deposit")
                                                                .Include("Destination")
                                                                .Include("PurchaseOrderRows.Product")
                                                                .Include("PurchaseOrderRows.Arrivals.DeliveryMode")
                                                                .Where(x => x.Id == purchaseOrderId).First();

                    // comprobamos si el proveedor esta presente
                    if (purchaseOrder.Supplier == null)
                    {
                        // Each check adds its own message before throwing, so the catch does not
                        // add the exception text a second time.
                        errors.Add("Proveedor no esta presente");
                        throw new Exception("Proveedor no esta presente");
                    }

                    // constructor de ficheros
                    var pedidosPlanchas = new PedidosPlanchas();

                    // Planta is fixed to "1", while the name and code come from settings on each
                    // run.
                    pedidosPlanchas.CabeceraPedido = new CabeceraPedido
                    {
                        NombreCliente = RenmeviaManager.CompanyName,
                        Planta = "1",
                        CodigoCliente = RenmeviaManager.CompanyCode,
                    };

                    #region Si no existen lineas hacemos throw

                    // Deleted rows are ignored everywhere below, so an order whose rows are all
                    // deleted is treated like one with no rows.
                    if (!purchaseOrder.PurchaseOrderRows.Any(x => !x.IsDeleted))
                    {
                        errors.Add("No lineas presente");
                        throw new Exception("No lineas presente");
                    }

                    #endregion 

                    // insertamos las filas

                    pedidosPlanchas.LineaPedidos = new LineaPedido[purchaseOrder.PurchaseOrderRows.Count(x => !x.IsDeleted)];

                    // index fills the array sized to the non-deleted row count. Each iteration
                    // either stores a line or throws, so all slots are filled when the loop ends.
                    int index = 0;

                    foreach (var purchaseOrderRow in purchaseOrder.PurchaseOrderRows.Where(x => !x.IsDeleted))
                    {
                        // Set when the first non-deleted score (in collection order, not by
                        // Sequence) has external code "P". It adds a note to Observacion at the
                        // end.
                        var thereIsBending = false;

                        // buscamos el bom a partir del producto
                        int? bomId = container.BomComponents
                                .Where(x => x.ProductId == purchaseOrderRow.ProductId && !x.IsDeleted)
                                .Select(x => x.BomId.HasValue ? x.BomId.Value : x.BomAlternativeCycle.BomId)
                                .FirstOrDefault();

                        // Only loaded on the fallback path below. When set, its quality, sheet
                        // width and length, and scores are used in place of the BOM's.
                        ProductSheetDetail productSheetDetail = null;

                        // si no existe el bom buscamos a partir de la orden de produccion
                        if (bomId.IsNullOrZero())
                        {
                            // Reached when no non-deleted BOM component uses this product
                            // (FirstOrDefault gives 0 for none). The row's production order row
                            // gives a product, and the first BOM of that product is used. A
                            // missing production order row or BOM also yields 0, which the next
                            // check treats as no BOM.
                            var productId = container.ProductionOrderRows.Where(x => x.Id == purchaseOrderRow.ProductionOrderRowId).Select(x => x.ProductId).FirstOrDefault();

                            bomId = container.Boms.Where(x => x.ProductId == productId).Select(x => x.Id).FirstOrDefault();

                            // The sheet detail is matched on the purchased product itself, not on
                            // the production order's product.
                            productSheetDetail = container.ProductSheetDetails.Include("ProductSheetDetailScoreTypes.ScoreType").Where(x => x.ProductId == purchaseOrderRow.ProductId && !x.IsDeleted).FirstOrDefault();
                        }

                        Bom bom = null;

                        if (!bomId.IsNullOrZero())
                        {
                            // A BOM found by either path is reloaded with its detail, quality,
                            // scores and score orientations.
                            bom = container.Boms.Include("BomDetail.ProductionQuality")
                                                .Include("BomScoreTypes.ScoreType")
                                                .Include("BomScoreTypes.OrientationIdComboBoxItem")
                                                .Where(x => x.Id == bomId)
                                                .FirstOrDefault();
                        }

                        // A row that leads to no BOM aborts the whole file with "producto no
                        // encontrado", and no partial XML is written.
                        if (bom != null)
                        {
                            // SuPedido joins document number, row number and row id: document 150,
                            // row 2 and id 987 give "150.2_987".
                            var line = new LineaPedido();

                            // concatenamos el numero de documento con el id de la linea de compras
                            line.SuPedido = $"{purchaseOrder.DocumentNumber}.{purchaseOrderRow.RowNumber}_{purchaseOrderRow.Id}";

                            // buscamos el codigo EAN patra el proveedor
                            var qualityId = productSheetDetail != null ?
                                                        productSheetDetail.QualityId :
                                                        bom.BomDetail.ProductionQualityId;

                            // The EAN code is the supplier's own code for the quality. It comes
                            // from the first non-deleted QualitySupplier that matches the order's
                            // supplier and that quality.
                            var qualitySupplier = container.QualitySuppliers.Where(x => x.SupplierId == purchaseOrder.SupplierId && !x.IsDeleted)
                                                                            .Where(x => x.QualityId == qualityId)
                                                                            .FirstOrDefault();

                            if (qualitySupplier != null)
                                line.CodigoEAN = qualitySupplier.Code;
                            else
                            {
                                errors.Add($"Linea {purchaseOrderRow.RowNumber}: CodigoEAN por calidad{bom.BomDetail.ProductionQuality.Code} no presente");
                                throw new Exception($"Linea {purchaseOrderRow.RowNumber}:CodigoEAN por calidad{bom.BomDetail.ProductionQuality.Code} no presente");
                            }

                            // Delivery address, hour and margin days are fixed values and are not
                            // read from the order.
                            line.DireccionEnvio = "1 ";
                            // InvariantCulture keeps the slashes literal; under another culture
                            // "/" would become that culture's date separator.
                            line.FechaEntrega = purchaseOrderRow.DeliveryDate.ToString("yyyy/MM/dd", System.Globalization.CultureInfo.InvariantCulture);
                            line.HoraEntrega = "12";
                            line.DiasMargen = "0";

                            // Sizes are checked on the BOM detail. The casts to int? truncate, so
                            // a width or length below 1 counts as zero and stops the file.
                            if (((int?)bom.BomDetail.SheetLength).IsNullOrZero() || ((int?)bom.BomDetail.SheetWidth).IsNullOrZero())
                            {
                                errors.Add($"Linea {purchaseOrderRow.RowNumber}:Medidas no presente");
                                throw new Exception($"Linea {purchaseOrderRow.RowNumber}:Medidas no presente");
                            }

                            // The "#####" format rounds to a whole number without grouping and
                            // still prints every digit: 1234.6 gives "1235" and 123456 gives
                            // "123456", while 0 would give an empty string.
                            line.AnchoPlancha = productSheetDetail != null ? productSheetDetail.SheetWidth.ToString("#####") : bom.BomDetail.SheetWidth.ToString("#####");
                            line.LargoPlancha = productSheetDetail != null ? productSheetDetail.SheetLength.ToString("#####") : bom.BomDetail.SheetLength.ToString("#####");
                            // Same format rule for the quantity, so a zero quantity is written as
                            // an empty element.
                            line.Cantidad = purchaseOrderRow.MainQuantity.ToString("#######");

                            // Printable notes of the order and of the row are joined with "-" and
                            // cut to 500 characters, e.g. notes "A" and "B" give "A-B".
                            var notes = container.Notes.Include("NoteUsage")
                                                        .Where(x=> ((x.NoteUsage.EntityName == "PurchaseOrder" && x.TableRecordId == purchaseOrder.Id) || (x.NoteUsage.EntityName == "PurchaseOrderRow" && x.TableRecordId == purchaseOrderRow.Id)) && !x.IsDeleted && x.NoteUsage.IsPrintable)
                                                        .Select(x=>x.Text).ToList();

                            // Without printable notes Observacion stays null, and XmlSerializer
                            // leaves that element out unless the bending note is added below.
                            if(notes.Any())
                            {
                                var finalText = string.Join("-", notes);

                                if (finalText.Length > 500)
                                    line.Observacion = finalText.Substring(0, 500);
                                else
                                    line.Observacion = finalText;
                            }

                            // Only BOM scores whose orientation item is named "Vertical" are used
                            // as creases; other orientations are ignored.
                            var verticalScores = bom.BomScoreTypes.Where(x => x.OrientationIdComboBoxItem.Name == "Vertical" && !x.IsDeleted);

                            // Scores from the sheet detail take precedence: when it has any
                            // non-deleted score, the BOM's vertical scores are skipped.
                            var scoresFromSheet = false;

                            if (productSheetDetail != null)
                            {
                                if (productSheetDetail.ProductSheetDetailScoreTypes.Any(x => !x.IsDeleted))
                                {
                                    if(productSheetDetail.ProductSheetDetailScoreTypes.Where(x=> !x.IsDeleted).First().ScoreType.ExternalCode == "P")
                                        thereIsBending = true;

                                    line.TipoPeticion = "A";

                                    var scoreIndex = 1;

                                    foreach (var item in productSheetDetail.ProductSheetDetailScoreTypes.Where(x => !x.IsDeleted).OrderBy(x => x.Sequence))
                                    {
                                        // Score values go into Hendido01, Hendido02 and so on, in
                                        // Sequence order. Only Hendido01 to Hendido10 exist, so
                                        // the property lookup finds a target for at most ten
                                        // scores.
                                        line.GetType().GetProperty("Hendido" + scoreIndex.ToString("00")).SetValue(line, item.Value.ToString("#####"));

                                        scoreIndex++;
                                    }

                                    scoresFromSheet = true;
                                }
                            }

                            if (!scoresFromSheet && verticalScores != null && verticalScores.Any())
                            {
                                if (verticalScores.First().ScoreType.ExternalCode == "P")
                                    thereIsBending = true;

                                line.TipoPeticion = "A";

                                var scoreIndex = 1;

                                foreach (var item in verticalScores.OrderBy(x => x.Sequence))
                                {
                                    // Same numbering as the sheet path. For example, three
                                    // vertical scores fill Hendido01 to Hendido03 and leave the
                                    // rest null, so those elements are omitted.
                                    line.GetType().GetProperty("Hendido" + scoreIndex.ToString("00")).SetValue(line, item.Value.ToString("#####"));

                                    scoreIndex++;
                                }
                            }

                            // TipoPeticion ends as "A" for every line, with or without scores.
                            line.TipoPeticion = "A";

                            // The bending note follows any printed notes after a " - " separator,
                            // or stands alone when there are none.
                            if(thereIsBending)
                                line.Observacion +=  !string.IsNullOrWhiteSpace(line.Observacion) ? " - Hendidos Planos" : "Hendidos Planos";

                            pedidosPlanchas.LineaPedidos[index] = line;

                            index++;
                        }
                        else
                            throw new Exception("producto no encontrado");
                    }

                    // Mapping an empty prefix to an empty namespace stops XmlSerializer from
                    // adding the xsi and xsd declarations to the root element.
                    XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                    ns.Add("", "");

                    // The name depends only on the document year and number, so sending the same
                    // order again overwrites the earlier file in the temp folder.
                    var fileName = _createFileName(purchaseOrder);

                    XmlSerializer serializer = new XmlSerializer(pedidosPlanchas.GetType(), "");
                    
                    // Encoding.UTF8 writes a byte order mark and makes the declaration state
                    // utf-8; indentation puts each element on its own line.
                    XmlWriterSettings settings = new XmlWriterSettings
                    { 
                        Indent = true, 
                        OmitXmlDeclaration = false,
                        Encoding = Encoding.UTF8
                    };

                    using (FileStream fs = File.Create(fileName))
                    {
                        using (XmlWriter writer = XmlWriter.Create(fs, settings))
                        {
                            serializer.Serialize(writer, pedidosPlanchas, ns);
                        }
                    }

                    return fileName;
                }
                catch (Exception ex)
                {
                    // The failure's message reaches the caller unless a check already gave one.
                    if (!errors.Any())
                    {
                        // This covers exceptions thrown without a prior check, such as no order
                        // matching the id (First throws) or a score index with no matching
                        // property.
                        errors.Add(ex.Message);
                    }
                    // The empty string is the failure signal that SendEmail checks.
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// The year comes from DocumentDate and is followed by " PL " and the document number, so
        /// document 150 gives "PedidosComprasPlancha &lt;year&gt; PL 150.xml" in the user's temp
        /// folder.
        /// </summary>
        static string _createFileName(PurchaseOrder purchaseOrder) => Path.Combine(Path.GetTempPath(), $"PedidosComprasPlancha {purchaseOrder.DocumentDate.ToString("yyyy")} PL {purchaseOrder.DocumentNumber}.xml");

        static Email _buildEmail(List<string> recipients, string filePath)
        {
            // The subject puts the file name inside parentheses, without its ".xml" extension.
            var subject = $"Pedidos de compras ({Path.GetFileName(filePath).Replace(".xml", string.Empty)})";

            // The attachment is built from the path of the temp file that _createXML wrote.
            var attachments = new List<Attachment>
            {
                new Attachment(filePath)
            };

            // The body text comes from configuration, and recipients reaches the Email as the
            // caller passed it, possibly null.
            return new Email(recipients, subject, RenmeviaManager.Body, attachments);
        }
    }
}
