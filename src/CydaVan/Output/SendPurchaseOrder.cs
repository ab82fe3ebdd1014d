/*
 * Builds a supplier purchase order as an XML file and can email it as an attachment. SendEmail and
 * TextXML both go through _createXML, which loads the order, its supplier and its rows from the
 * ERP database. For each active row it resolves a BOM, a quality code, the sheet size, the scores
 * and the notes, and fills one LineaPedido under a PedidosPlanchas root. The file is written to
 * the temp folder and its path returned; any failure yields an empty path and a message in errors.
 * SendEmail mails only when a path came back with no errors, using mail settings and body text
 * from CydavanManager.
 */
using CyroNor.Cydavan;
using ERP.Database;
using ERP.Domain.Components;
using ERP.Domain.DatabaseContextManager;
using ERP.Domain.Utilities.MathExtensions;
using MimeKit;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace CyroNor.CydaVan.Output
{
    /// <summary>
    /// Holds no state; each build opens its own database context, so calls share no data.
    /// </summary>
    public static class SendPurchaseOrder
    {
        /// <summary>
        /// Item1 is the result of mailSender.Send, or false when the file could not be built. Item2
        /// carries the build messages and is empty on success. A null recipients list is passed on
        /// to Email as is.
        /// </summary>
        public static Tuple<bool, List<string>> SendEmail(int purchaseOrderId, List<string> recipients = null)
        {
            var xmlFile = _createXML(purchaseOrderId, out var errors);

            // Both checks are needed: a failed build returns an empty path with its message.
            if (!string.IsNullOrWhiteSpace(xmlFile) && !errors.Any())
            {
                // The sender is only built once a file exists, so a failed build never reaches the
                // mail settings.
                var mailSender = new MailSender(CydavanManager.Sender, CydavanManager.SMTP, CydavanManager.Port, CydavanManager.User, CydavanManager.Password, CydavanManager.IsSSLEnabled,
                    CydavanManager.TenantId, CydavanManager.ClientId, CydavanManager.ClientSecret, CydavanManager.Scope, CydavanManager.GrantType);
                var email = _buildEmail(recipients, xmlFile);
                var mail = mailSender.GetMailMessage(email, true);
                return new Tuple<bool, List<string>>(mailSender.Send(mail), errors);
            }

            return new Tuple<bool, List<string>>(false, errors);
        }

        /// <summary>
        /// Builds the file without sending it and returns its path, or an empty string on failure;
        /// the error messages are discarded.
        /// </summary>
        public static string TextXML(int purchaseOrderId)
        {
            return _createXML(purchaseOrderId, out _);
        }

        /// <summary>
        /// errors is assigned before the try so that the catch can read it. An exception thrown
        /// while creating the context itself is not caught here and reaches the caller.
        /// </summary>
        private static string _createXML(int purchaseOrderId, out List<string> errors)
        {
            using (var dbContext = new ErpDatabaseContainer(ConnectionStringsManager.SelectedConnectionString))
            {
                errors = new List<string>();
                try
                {
                    // Eager-loads the supplier and its certification, the deposit, the
                    // destination, and each row's product and arrivals in one query. First throws
                    // when no order has this id, and that message becomes the error.
                    var purchaseOrder = dbContext.PurchaseOrders.Include("Supplier.Certification").Include(x => x.Deposit).Include(x => x.Destination).Include("PurchaseOrderRows.Product").Include("PurchaseOrderRows.Arrivals.DeliveryMode")
                        .First(x => x.Id == purchaseOrderId);
                    if (purchaseOrder.Supplier == null)
                    {
                        errors.Add("Proveedor no esta presente");
                        throw new Exception("Proveedor no esta presente");
                    }

                    var pedidosPlanchas = new PedidosPlanchas();
                    // The header names the company from CydavanManager and identifies the supplier
                    // by its external code.
                    pedidosPlanchas.CabeceraPedido = new CabeceraPedido
                    {
                        NombreCliente = CydavanManager.CompanyName,
                        Planta = CydavanManager.CompanyCode,
                        CodigoCliente = purchaseOrder.Supplier.ExternalCode
                    };

                    // Soft-deleted rows are ignored throughout, so an order whose rows are all
                    // deleted counts as having none.
                    if (!purchaseOrder.PurchaseOrderRows.Any(x => !x.IsDeleted))
                    {
                        errors.Add("No lineas presente");
                        throw new Exception("No lineas presente");
                    }

                    // One slot per active row. Each row either fills its slot or throws, so i ends
                    // equal to the array length.
                    pedidosPlanchas.LineaPedidos = new LineaPedido[purchaseOrder.PurchaseOrderRows.Count(x => !x.IsDeleted)];
                    var i = 0;
                    foreach (var purchaseOrderRow in purchaseOrder.PurchaseOrderRows.Where(x => !x.IsDeleted))
                    {
                        // Finds a BOM that uses the row's product as a component, taking the
                        // component's own BomId or else its alternative cycle's BomId; no match
                        // gives 0.
                        var bomId = dbContext.BomComponents.Where(x => x.ProductId == purchaseOrderRow.ProductId && !x.IsDeleted)?.Select(x => x.BomId ?? x.BomAlternativeCycle.BomId).FirstOrDefault() ?? 0;
                        ProductSheetDetail productSheetDetail = null;
                        // Fallback path: take the BOM of the product made by the linked production
                        // order row, and load the purchased product's sheet detail. When found,
                        // that detail overrides quality, sheet size and scores. The sheet detail
                        // is only looked up on this path.
                        if (bomId.IsNullOrZero())
                        {
                            var productId = dbContext.ProductionOrderRows.Where(x => x.Id == purchaseOrderRow.ProductionOrderRowId).Select(x => x.ProductId).FirstOrDefault();
                            bomId = dbContext.Boms.Where(x => x.ProductId == productId).Select(x => x.Id).FirstOrDefault();
                            productSheetDetail = dbContext.ProductSheetDetails.Include(x => x.ProductSheetDetailScoreTypes).Where(x => x.ProductId == purchaseOrderRow.ProductId && !x.IsDeleted)?.FirstOrDefault();
                        }

                        Bom bom = null;
                        if (!bomId.IsNullOrZero())
                        {
                            // Loads the BOM detail, score types and routing machines, which the
                            // quality, size, score and custom note steps below read.
                            bom = dbContext.Boms.Include("BomDetail.ProductionQuality").Include("BomScoreTypes.ScoreType").Include("BomScoreTypes.OrientationIdComboBoxItem").Include("BomComponents.BomRouting.Machine")
                                .FirstOrDefault(x => x.Id == bomId);
                        }

                        if (bom != null)
                        {
                            var lineaPedido = new LineaPedido();
                            // Example: document 123, row number 2 and row id 45 give "123.2_45".
                            lineaPedido.SuPedido = string.Format("{0}.{1}_{2}", purchaseOrder.DocumentNumber, purchaseOrderRow.RowNumber, purchaseOrderRow.Id)
                                ;
                            // Quality comes from the sheet detail when there is one, else from the
                            // BOM. The EAN code is this supplier's code for that quality, and a
                            // missing code aborts the whole file.
                            var qualityId = productSheetDetail != null ? productSheetDetail.QualityId : bom.BomDetail.ProductionQualityId;
                            var qualitySupplier = dbContext.QualitySuppliers.Where(x => x.SupplierId == purchaseOrder.SupplierId && !x.IsDeleted).Where(x => x.QualityId == qualityId).FirstOrDefault();
                            if (qualitySupplier != null)
                            {
                                lineaPedido.CodigoEAN = qualitySupplier.Code;
                            }
                            else
                            {
                                errors.Add("Linea " + purchaseOrderRow.RowNumber + ": CodigoEAN por calidad" + bom.BomDetail.ProductionQuality.Code + " no presente");
                                throw new Exception("Linea " + purchaseOrderRow.RowNumber + ":CodigoEAN por calidad" + bom.BomDetail.ProductionQuality.Code + " no presente");
                            }

                            // Address, hour, margin days and request type are fixed values. Only
                            // the date comes from the row, formatted with the invariant culture so
                            // the separators are slashes.
                            lineaPedido.DireccionEnvio = "1 ";
                            lineaPedido.FechaEntrega = purchaseOrderRow.DeliveryDate.ToString("yyyy/MM/dd", System.Globalization.CultureInfo.InvariantCulture);
                            lineaPedido.HoraEntrega = "12";
                            lineaPedido.DiasMargen = "0";
                            lineaPedido.TipoPeticion = "A";
                            // The BOM sizes are required even when a sheet detail supplies its
                            // own, and the sheet detail's sizes are then checked as well.
                            if (bom.BomDetail.SheetLength.IsNullOrZero() || bom.BomDetail.SheetWidth.IsNullOrZero())
                            {
                                errors.Add("Linea " + purchaseOrderRow.RowNumber + ":Medidas no presente");
                                throw new Exception("Linea " + purchaseOrderRow.RowNumber + ":Medidas no presente");
                            }
                            if (productSheetDetail != null)
                            {
                                if (productSheetDetail.SheetLength.IsNullOrZero() || productSheetDetail.SheetWidth.IsNullOrZero())
                                {
                                    errors.Add("Linea " + purchaseOrderRow.RowNumber + ":Medidas no presente");
                                    throw new Exception("Linea " + purchaseOrderRow.RowNumber + ":Medidas no presente");
                                }
                            }
                            // The "#####" format prints a whole number with no group separators,
                            // so a fractional value such as 1250.6 becomes "1251". A zero would
                            // print as an empty string, which the checks above exclude.
                            lineaPedido.AnchoPlancha = productSheetDetail != null ? productSheetDetail.SheetWidth.ToString("#####") : bom.BomDetail.SheetWidth.ToString("#####");

                            lineaPedido.LargoPlancha = productSheetDetail != null ? productSheetDetail.SheetLength.ToString("#####") : bom.BomDetail.SheetLength.ToString("#####");

                            // The same style of format applies to the quantity: a fractional
                            // amount is rounded and zero gives an empty string.
                            lineaPedido.Cantidad = purchaseOrderRow.MainQuantity.ToString("#######");

                            var observation = string.Empty;
                            // Collects the printable, active notes attached either to the whole
                            // order or to this row.
                            var notes = dbContext.Notes.Include(x => x.NoteUsage).Where(x =>
                             ((x.NoteUsage.EntityName == "PurchaseOrder" && x.TableRecordId == purchaseOrder.Id) || (x.NoteUsage.EntityName == "PurchaseOrderRow" && x.TableRecordId == purchaseOrderRow.Id)) && !x.IsDeleted && x.NoteUsage.IsPrintable).Select(x => x.Text).ToList();

                            // Machine custom notes are all machine notes whose usage name contains
                            // CYDAVANCustomNote. The machine code is whatever remains after
                            // removing the "_CYDAVANCustomNote" suffix.
                            var machineCustomNotes = dbContext.Notes.Include(x => x.NoteUsage).AsNoTracking().Where(x => x.NoteUsage.EntityName == "Machine" && !x.IsDeleted && x.NoteUsage.Name.Contains("CYDAVANCustomNote")).ToList();
                            // Only machines found on this row's BOM routing contribute notes,
                            // through _buildCustomNotes.
                            if (machineCustomNotes.Any())
                            {
                                var machineCodes = machineCustomNotes.Select(x => x.NoteUsage.Name.Replace("_CYDAVANCustomNote", "")).ToList();
                                observation = _buildCustomNotes(machineCodes, bom, dbContext, machineCustomNotes);
                            }

                            // These notes follow the custom notes, which end in "; ". For example,
                            // custom text "A; " plus notes X and Y gives "A; X;Y".
                            if (notes.Any())
                            {
                                observation += string.Join(";", notes);
                            }

                            if (!string.IsNullOrWhiteSpace(observation))
                            {
                                // The cap is 500 characters; anything past it is cut, and the
                                // order and row notes at the end are the first to go.
                                if (observation.Length > 500)
                                {
                                    lineaPedido.Observacion = observation.Substring(0, 500);
                                }
                                else
                                {
                                    lineaPedido.Observacion = observation;
                                }
                            }

                            // Uses only active vertical BOM scores. This query over the loaded
                            // collection is evaluated again each time it is enumerated below.
                            var orderedVertical = bom.BomScoreTypes.Where(x => x.OrientationIdComboBoxItem.Name == "Vertical" && !x.IsDeleted);
                            // Sheet detail scores take precedence over BOM scores, and the two
                            // sources are never mixed in one line.
                            if (productSheetDetail != null && productSheetDetail.ProductSheetDetailScoreTypes.Any(x => !x.IsDeleted))
                            {
                                var index = 1;
                                foreach (var item in productSheetDetail.ProductSheetDetailScoreTypes.Where(y => !y.IsDeleted).OrderBy(x => x.Sequence))
                                {
                                    // Writes the n-th score by Sequence into the property
                                    // HendidoNN found by name, so the third score goes to
                                    // Hendido03. LineaPedido declares only Hendido01 to Hendido20.
                                    typeof(LineaPedido).GetProperty("Hendido" + index.ToString("00")).SetValue(lineaPedido, item.Value.ToString("#####"));
                                    index++;
                                }
                                // TipoHendido takes the active score type with the lowest
                                // Sequence, the one written to Hendido01.
                                lineaPedido.TipoHendido = productSheetDetail.ProductSheetDetailScoreTypes.Where(x => !x.IsDeleted).OrderBy(x => x.Sequence).FirstOrDefault().ScoreType.ExternalCode;
                            }
                            else if (orderedVertical != null && orderedVertical.Any())
                            {
                                var index = 1;
                                foreach (var item in orderedVertical.OrderBy(x => x.Sequence))
                                {
                                    // Same reflection step as above, fed from the BOM's vertical
                                    // scores.
                                    typeof(LineaPedido).GetProperty("Hendido" + index.ToString("00")).SetValue(lineaPedido, item.Value.ToString("#####"));
                                    index++;
                                }
                                lineaPedido.TipoHendido = orderedVertical.OrderBy(x => x.Sequence).FirstOrDefault().ScoreType.ExternalCode;
                            }

                            // Any certification on the supplier marks the line "MIX". Otherwise
                            // CertFSC stays null and is left out of the XML.
                            if (purchaseOrder.Supplier.Certification != null)
                            {
                                lineaPedido.CertFSC = "MIX";
                            }
                            pedidosPlanchas.LineaPedidos[i] = lineaPedido;
                            i++;
                        }
                        else
                        {
                            errors.Add("Linea " + purchaseOrderRow.RowNumber + ":producto no encontrado");
                            throw new Exception("Linea " + purchaseOrderRow.RowNumber + ":producto no encontrado");
                        }
                    }

                    // Mapping the empty prefix to the empty namespace stops the serializer from
                    // adding xsi and xsd declarations to the root element.
                    var ns = new XmlSerializerNamespaces();
                    ns.Add("", "");

                    var path = _createFileName(purchaseOrder);

                    var serializer = new XmlSerializer(pedidosPlanchas.GetType(), "");
                    // File.Create overwrites an existing file, so rebuilding the same order
                    // replaces the earlier file at the same path.
                    using (var xmlFile = File.Create(path))
                    {
                        // The root element is PedidosPlanchas. Because of the XmlElement
                        // attribute, lines appear as repeated LineaPedido elements with no wrapper
                        // element, and null properties are omitted.
                        serializer.Serialize(xmlFile, pedidosPlanchas, ns);
                    }
                    return path;
                }
                catch (Exception ex)
                {
                    // Every failure ends up here, including the deliberate throws after
                    // errors.Add. Callers get an empty path and the message of the failure.
                    if (!errors.Any())
                    {
                        // A message already added before a deliberate throw is kept as the only
                        // entry, so the same text is not added twice.
                        errors.Add(ex.Message);
                    }
                    return string.Empty;
                }
            }
        }

        private static string _createFileName(PurchaseOrder purchaseOrder)
        {
            // Example: order 123 in document year YYYY becomes "PedidosComprasPlancha YYYY PL
            // 123.xml" in the temp folder. The same year and number always give the same path.
            return Path.Combine(Path.GetTempPath(), "PedidosComprasPlancha " + purchaseOrder.DocumentDate.ToString("yyyy") + " PL " + purchaseOrder.DocumentNumber + ".xml");
        }

        private static Email _buildEmail(List<string> recipients, string filePath)
        {
            // The subject reuses the file name without its extension, for example "Pedidos de
            // compras (PedidosComprasPlancha YYYY PL 123)".
            var subject = "Pedidos de compras (" + Path.GetFileName(filePath).Replace(".xml", string.Empty) + ")";
            var attachments = new List<System.Net.Mail.Attachment>()
            {
                new System.Net.Mail.Attachment(filePath),
            };
            // The body text comes from CydavanManager, and the only attachment is the file at
            // filePath.
            return new Email(recipients, subject, CydavanManager.Body, attachments);
        }

        /// <summary>
        /// For each machine code, finds the machine with that code on the BOM's active routing and
        /// collects its custom notes. Each group is joined with "; " and also ends in "; ". Codes
        /// not present on the routing add nothing.
        /// </summary>
        private static string _buildCustomNotes(List<string> machineCodes, Bom bom, ErpDatabaseContainer dbContext, List<Note> customNotes)
        {
            var observation = string.Empty;

            foreach (var machineCode in machineCodes)
            {
                // Takes the MachineId of the first matching component; no match gives the default
                // value, which IsNullOrZero skips.
                var machineId = bom.BomComponents.Where(x => !x.IsDeleted && x.BomRouting != null && x.BomRouting.Machine.Code == machineCode).Select(x => x.BomRouting.MachineId).FirstOrDefault();
                if (!machineId.IsNullOrZero())
                {
                    // customNotes holds notes for any machine, so this keeps only those attached
                    // to the machine found.
                    var notesMachine = customNotes.Where(x => !x.IsDeleted && x.TableRecordId == machineId).Select(x => x.Text).ToList();
                    if (notesMachine.Any())
                    {
                        observation += string.Join("; ", notesMachine) + "; ";
                    }
                }
            }
            return observation;
        }
    }

    /// <summary>
    /// Root object handed to XmlSerializer; with no XmlRoot attribute, the class name becomes the
    /// root element name.
    /// </summary>
    public class PedidosPlanchas
    {
        public CabeceraPedido CabeceraPedido { get; set; }

        [XmlElement("LineaPedido")]
        public LineaPedido[] LineaPedidos { get; set; }
    }

    /// <summary>
    /// Header element holding the client name, the plant and the supplier code set in _createXML.
    /// </summary>
    public class CabeceraPedido
    {
        public string NombreCliente { get; set; }
        public string Planta { get; set; }
        public string CodigoCliente { get; set; }
    }

    /// <summary>
    /// One order line. Every field is a string already formatted by _createXML, so the serializer
    /// writes each value as given. The Hendido01 to Hendido20 properties are set by name through
    /// reflection, so renaming them breaks that step.
    /// </summary>
    public class LineaPedido
    {
        public string SuPedido { get; set; }

        public string CodigoEAN { get; set; }

        public string DireccionEnvio { get; set; }

        public string FechaEntrega { get; set; }

        public string HoraEntrega { get; set; }

        public string DiasMargen { get; set; }

        public string TipoPeticion { get; set; }

        public string AnchoPlancha { get; set; }

        public string LargoPlancha { get; set; }

        public string Cantidad { get; set; }

        public string Observacion { get; set; }

        public string Hendido01 { get; set; }

        public string Hendido02 { get; set; }

        public string Hendido03 { get; set; }

        public string Hendido04 { get; set; }

        public string Hendido05 { get; set; }

        public string Hendido06 { get; set; }

        public string Hendido07 { get; set; }

        public string Hendido08 { get; set; }

        public string Hendido09 { get; set; }

        public string Hendido10 { get; set; }

        public string Hendido11 { get; set; }

        public string Hendido12 { get; set; }

        public string Hendido13 { get; set; }

        public string Hendido14 { get; set; }

        public string Hendido15 { get; set; }

        public string Hendido16 { get; set; }

        public string Hendido17 { get; set; }

        public string Hendido18 { get; set; }

        public string Hendido19 { get; set; }

        public string Hendido20 { get; set; }

        /// <summary>
        /// External code of the active score with the lowest Sequence, taken from whichever source
        /// filled the Hendido fields.
        /// </summary>
        public string TipoHendido { get; set; }

        public string CertFSC { get; set; }
    }
}
