/*
 * Turns the pallet lines of one product transaction into an Excel packing list saved in the
 * configured attachment folder. GetAttachment checks the Mirevik settings, then
 * _getOutboundFilePath runs _generateDocument and turns any exception into an error message.
 * _generateDocument maps each non-deleted pallet row to a MirevikItem, writes a header row and one
 * row per item, and saves under a name that does not clash with existing files. Results come back
 * as a pair of saved path and error text.
 */
using DocumentFormat.OpenXml.Spreadsheet;
using ERP.Database;
using ERP.Domain;
using ERP.Domain.Components;
using ERP.Domain.Utilities.String;
using SpreadsheetLight;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CyroNor.MIREVIK
{
    public class MirevikManager
    {
        #region Configurations
        /// <summary>
        /// Settings are read from AppSettings on every access, so a changed setting is seen on the
        /// next call.
        /// </summary>
        public static string Type { get { return "Mirevik"; } }
        public static bool IsConnected { get { return AppSettings.GetValue<bool>("CyroNor.Mirevik.IsConnected"); } }
        public static string DepositCode { get { return AppSettings.GetValue("CyroNor.Mirevik.DepositCode"); } }
        public static string AttachmentPath { get { return AppSettings.GetValue("CyroNor.Mirevik.AttachmentPath"); } }
        #endregion

        #region Methods
        #region Document Generation

        /// <summary>
        /// Returns the saved path in Item1 and an error message in Item2. Checks run in the order
        /// connected, DepositCode, AttachmentPath, and the first failure comes back with an empty
        /// path. When the transaction has no pallet rows both parts are empty.
        /// </summary>
        public static Tuple<string, string> GetAttachment(int productTransactionId)
        {
            if (!IsConnected)
            {
                return new Tuple<string, string>(string.Empty, "Please enable Mirevik in the Jalvovik Settings");
            }
            if (string.IsNullOrEmpty(DepositCode))
            {
                return new Tuple<string, string>(string.Empty, "Please set Mirevik DepositCode");
            }
            if (string.IsNullOrEmpty(AttachmentPath))
            {
                return new Tuple<string, string>(string.Empty, "Please set Mirevik AttachmentPath");
            }

            return _getOutboundFilePath(productTransactionId);
        }

        private static Tuple<string, string> _getOutboundFilePath(int productTransactionId)
        {
            using (var context = new ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
            {
                try
                {
                    var path = _generateDocument(productTransactionId);

                    return new Tuple<string, string>(path, string.Empty);
                }
                catch (Exception ex)
                {
                    // Any failure while querying or writing, such as an IO error on save, is
                    // reported through Item2 instead of being thrown to the caller.
                    return new Tuple<string, string>(string.Empty, ex.Message);
                }
            }
        }

        private static string _generateDocument(int productTransactionId)
        {
            using (SLDocument document = new SLDocument())
            {
                using (var context = new ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
                {
                    // The new workbook's default first sheet is renamed, so the packing list is
                    // written to that sheet.
                    document.RenameWorksheet(SLDocument.DefaultFirstSheetName, "PACKING LIST");

                    #region Mirevik Items
                    List<MirevikItem> mirevikItems = new List<MirevikItem>();
                    // Loads the non-deleted pallet rows of the requested transaction; the Include
                    // paths pull in the order, product, inbound load document and outbound
                    // transaction read by the mapping below.
                    context.ProductTransactionRowPallets.Include("ProductTransactionRow.ProductionOrderRow.Order")
                        .Include("ProductTransactionRow.Product")
                        .Include("Pallet.InboundProductTransactionRow.ProductTransaction")
                        .Include("ProductTransactionRow.ProductTransaction").Where(x => !x.IsDeleted && x.ProductTransactionRow.ProductTransactionId == productTransactionId).ToList()
                        .ForEach(x =>
                        {
                            mirevikItems.Add(new MirevikItem() {
                                    CodArticolo = x.ProductTransactionRow.Product.Code,
                                    DescArticolo = x.ProductTransactionRow.Product.Description1,
                                    SSCC = x.Pallet.Sscc,
                                    Quantita = x.Quantity,
                                    LoadDocument = x.Pallet.InboundProductTransactionRow.ProductTransaction,
                                    Commessa = x.ProductTransactionRow.ProductionOrderRow.Order.DocumentNumber + "." + ("00" + (x.ProductTransactionRow.ProductionOrderRow.RowNumber + 1).ToString()).Right(2),
                                    NumeroDTT = x.ProductTransactionRow.ProductTransaction.DocumentNumber
                            });
                        });
                    #endregion

                    #region Document
                    // The three styles share the border and alignment from _setBaseStyle; they
                    // differ in font and FormatCode.
                    SLStyle baseHeaderStyle = new SLStyle() { Font = { Bold = true, FontSize = 13 } };
                    _setBaseStyle(baseHeaderStyle);
                    SLStyle baseDateStyle = new SLStyle() { FormatCode = "yyyy-MM-dd", Font = { FontSize = 11 } };
                    _setBaseStyle(baseDateStyle);
                    SLStyle baseTextStyle = new SLStyle() { FormatCode = "0", Font = { FontSize = 11 } };
                    _setBaseStyle(baseTextStyle);

                    List<string> headers = new List<string> { "SSCC", "Commessa", "Data di Produzione", "Codice Articolo", "Descrizione Articolo", "Quantità" };

                    foreach (string header in headers)
                    {
                        // Columns are one-based, so header index 0 goes to column 1; IndexOf finds
                        // the right column because the header names are distinct.
                        document.SetCellValue(1, headers.IndexOf(header) + 1, header);
                        document.SetCellStyle(1, headers.IndexOf(header) + 1, baseHeaderStyle);
                    }
                    int row = 2;
                    baseHeaderStyle.Font.Bold = false;
                    baseHeaderStyle.Font.FontSize = 11;
                    // With no items nothing is written to disk and an empty path is returned.
                    if (mirevikItems.Any())
                    {
                        foreach (MirevikItem item in mirevikItems)
                        {
                            document.SetCellValue(row, 1, item.SSCC);
                            document.SetCellValue(row, 2, item.Commessa);
                            document.SetCellValue(row, 3, item.DataProduzione.ToString("dd/MM/yyyy"));
                            document.SetCellValue(row, 4, item.CodArticolo);
                            document.SetCellValue(row, 5, item.DescArticolo);
                            document.SetCellValue(row, 6, item.Quantita);

                            document.SetCellStyle(row, 1, baseTextStyle);
                            document.SetCellStyle(row, 2, baseTextStyle);
                            document.SetCellStyle(row, 3, baseDateStyle);
                            document.SetCellStyle(row, 4, baseTextStyle);
                            document.SetCellStyle(row, 5, baseTextStyle);
                            document.SetCellStyle(row, 6, baseTextStyle);

                            row++;
                        }

                        foreach (string header in headers)
                        {
                            // Auto-fit runs after all rows are written, so widths account for the
                            // data as well as the headers.
                            document.AutoFitColumn(headers.IndexOf(header) + 1);
                        }

                        // Name is the first item's DTT number and production date, as
                        // NumeroDTT_dd-MM-yyyy, then passed through MakeValidFileName.
                        string fileName = mirevikItems.First().NumeroDTT + "_" + mirevikItems.First().DataProduzione.ToString("dd-MM-yyyy");
                        fileName = fileName.MakeValidFileName();

                        // The extension is appended only after the clash check below, so the
                        // counter suffix lands before ".xlsx".
                        string finalPath = AttachmentPath + @"\" + fileName;

                        if (File.Exists(finalPath + ".xlsx"))
                        {
                            int counter = 1;
                            // Adds a counter until no file exists: if X.xlsx is taken, X_(1) is
                            // tried, then "_(1)" is replaced by "_(2)", and so on; counter - 1
                            // names the suffix from the previous pass.
                            while (File.Exists(finalPath + ".xlsx"))
                            {
                                if (finalPath.Contains(String.Format("_({0})", counter - 1)))
                                {
                                    finalPath = finalPath.Replace(String.Format("_({0})", counter - 1), String.Format("_({0})", counter));
                                }
                                else
                                {
                                    finalPath = String.Format("{0}_({1})", finalPath, counter);
                                }
                                counter++;
                            }
                        }

                        finalPath += ".xlsx";

                        document.SaveAs(finalPath);
                        document.Dispose();
                        return finalPath;
                    }
                    #endregion
                    return string.Empty;
                }
            }
        }
        #endregion

        /// <summary>
        /// Gives a style a thin black border on all four sides and centers its content
        /// horizontally.
        /// </summary>
        private static void _setBaseStyle(SLStyle style)
        {
            style.SetTopBorder(BorderStyleValues.Thin, System.Drawing.Color.Black);
            style.SetBottomBorder(BorderStyleValues.Thin, System.Drawing.Color.Black);
            style.SetLeftBorder(BorderStyleValues.Thin, System.Drawing.Color.Black);
            style.SetRightBorder(BorderStyleValues.Thin, System.Drawing.Color.Black);
            style.SetHorizontalAlignment(HorizontalAlignmentValues.Center);
        }
        #endregion
    }
}
