/*
 * Imports WELTEZO order spreadsheets. Files with an extension are downloaded over SFTP on port 22
 * into AttachmentPath and each one is deleted on the server right after its download. ParseFile
 * reads the first worksheet of each file through the Jet OLE DB provider, maps each non-empty row
 * to a WELTEZOItem by column position, and stores every row in MongoDB together with its raw
 * values before moving to the next. CreateErrorExport writes items and their Errors to a new xlsx
 * file in AttachmentPath. All connection and path settings are read from AppSettings on each
 * access.
 */
using ERP.Database;
using ERP.Domain;
using ERP.Domain.DatabaseContextManager;
using ERP.Domain.Utilities.String;
using Infralution.Localization.Wpf;
using MongoDB.Bson;
using MongoDB.Driver;
using Renci.SshNet;
using SpreadsheetLight;
using SpreadsheetLight.Charts;
using SpreadsheetLight.Drawing;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.OleDb;
using System.Diagnostics.Contracts;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Reflection.Emit;
using System.Runtime.Remoting.Metadata.W3cXsd2001;
using System.Security.Permissions;
using System.Threading;
using System.Threading.Tasks;

namespace CyroNor.WELTEZO
{
    /// <summary>
    /// Entry point for the WELTEZO spreadsheet import; every setting below is read from
    /// AppSettings on each access, so a changed value takes effect on the next call.
    /// </summary>
    public class WELTEZOManager
    {
        public static Boolean IsConnected
        {
            get { return ERP.Domain.Components.AppSettings.GetValue<Boolean>("CyroNor.WELTEZO.IsConnected"); }
        }
        public static String CustomerCode
        {
            get { return ERP.Domain.Components.AppSettings.GetValue("CyroNor.WELTEZO.CustomerCode"); }
        }
        public static String AttachmentPath
        {
            get { return ERP.Domain.Components.AppSettings.GetValue("CyroNor.WELTEZO.AttachmentPath"); }
        }
        public static String FTPUser
        {
            get { return ERP.Domain.Components.AppSettings.GetValue("CyroNor.WELTEZO.FTP.User"); }
        }
        public static String FTPPassword
        {
            get { return ERP.Domain.Components.AppSettings.GetValue("CyroNor.WELTEZO.FTP.Password"); }
        }
        public static String FTPServer
        {
            get { return ERP.Domain.Components.AppSettings.GetValue("CyroNor.WELTEZO.FTP.Server"); }
        }
        public static String FTPPath
        {
            get { return ERP.Domain.Components.AppSettings.GetValue("CyroNor.WELTEZO.FTP.Path"); }
        }

        /// <summary>
        /// Settings are checked in a fixed order and the first missing one stops the import with
        /// its message, before any connection is made.
        /// </summary>
        public static async Task<List<List<WELTEZOItem>>> DownloadAndParseOrders()
        {
            try
            {
                // The IsConnected switch is checked first, so a disabled integration reports that
                // even when other settings are missing too.
                if (!IsConnected)
                {
                    throw new Exception("Habilite WELTEZO en la configuración de Jalvovik");
                }
                if (String.IsNullOrEmpty(AttachmentPath))
                {
                    throw new Exception("Por favor configure WELTEZO AttachmentPath");
                }
                if (String.IsNullOrEmpty(FTPPath))
                {
                    throw new Exception("Por favor configure WELTEZO FTPPath");
                }
                if (String.IsNullOrEmpty(FTPUser))
                {
                    throw new Exception("Por favor configure WELTEZO FTPUser");
                }
                if (String.IsNullOrEmpty(FTPServer))
                {
                    throw new Exception("Por favor configure WELTEZO FTPServer");
                }
                if (String.IsNullOrEmpty(FTPPassword))
                {
                    throw new Exception("Por favor configure WELTEZO FTPPassword");
                }

                return await _importOrders();
            }
            catch (Exception ex)
            {
                // Only the message is carried on; the original exception type and stack are not.
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Returns one list per downloaded file that parsed to at least one item, or null when the
        /// server folder held no files.
        /// </summary>
        private static async Task<List<List<WELTEZOItem>>> _importOrders()
        {
            try
            {
                using (ErpDatabaseContainer dbContext = new ErpDatabaseContainer(ConnectionStringsManager.SelectedConnectionString))
                {
                    dbContext.Configuration.LazyLoadingEnabled = true;
                    List<String> files = new List<string>();
                    using (SftpClient sftp = new SftpClient(FTPServer, 22, FTPUser, FTPPassword))
                    {
                        sftp.Connect();
                        // The listing is read once before the loop, and entries whose name has no
                        // extension are skipped.
                        foreach (var item in sftp.ListDirectory(FTPPath).Select(x => x.FullName).ToList().Where(x => Path.GetExtension(x) != String.Empty).ToList())
                        {
                            // A local file with the same name is overwritten by File.Create.
                            using (Stream fileStream = File.Create(AttachmentPath + "\\" + Path.GetFileName(item)))
                            {
                                sftp.DownloadFile(item, fileStream);
                                files.Add(AttachmentPath + "\\" + Path.GetFileName(item));
                                // Each remote file is deleted right after its download, so a later
                                // failure does not bring back the files already taken.
                                sftp.DeleteFile(item);
                            }
                        }
                        sftp.Disconnect();
                    }
                    if (files.Any())
                    {
                        List<List<WELTEZOItem>> parsedOrders = new List<List<WELTEZOItem>>();
                        foreach (String file in files)
                        {
                            // Files are parsed one after another, and a parse failure stops the
                            // loop and leaves the remaining downloaded files unparsed on disk.
                            List<WELTEZOItem> currentOrders = await ParseFile(file);
                            if (currentOrders != null && currentOrders.Any())
                            {
                                parsedOrders.Add(currentOrders);
                            }
                        }
                        files.Clear();
                        return parsedOrders;
                    }

                    return null;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Unlike _importOrders, this only downloads, sorting each file into a subfolder of
        /// AttachmentPath named after its call-off number, and returns the local paths.
        /// </summary>
        public static async Task<List<String>> DownloadFiles(CancellationToken _currentCancellationToken)
        {
            // The token is only passed to Task.Run and is not checked inside the loop, so a
            // download already running continues to the end.
            return await Task.Run(new Func<List<String>>(() =>
            {
                List<String> downloadedFiles = new List<String>();
                using (SftpClient sftp = new SftpClient(FTPServer, 22, FTPUser, FTPPassword))
                {
                    sftp.Connect();
                    List<String> processedFiles = sftp.ListDirectory(FTPPath).Select(x => x.FullName).ToList().Where(x => Path.GetExtension(x) != String.Empty).ToList();
                    if (processedFiles.Any())
                    {
                        foreach (var item in processedFiles)
                        {
                            // Takes the third underscore-separated part of the name, e.g.
                            // "A_B_123_x.xls" gives "123"; a name with fewer than three parts
                            // throws IndexOutOfRangeException.
                            string callOffNumber = Path.GetFileName(item).Split('_')[2];
                            string callOffFolder = AttachmentPath + "\\" + callOffNumber;
                            // A call-off value that would lead outside AttachmentPath, such as
                            // "..", is skipped, and its file stays on the server.
                            if (!_isInsideFolder(AttachmentPath, callOffFolder))
                            {
                                continue;
                            }
                            // CreateDirectory returns the existing folder when it is already
                            // there, so several files with one call-off number share a folder.
                            DirectoryInfo callOffDirectory = Directory.CreateDirectory(callOffFolder);
                            using (Stream fileStream = File.Create(callOffDirectory.FullName + "\\" + Path.GetFileName(item)))
                            {
                                sftp.DownloadFile(item, fileStream);
                                downloadedFiles.Add(callOffDirectory.FullName + "\\" + Path.GetFileName(item));
                                sftp.DeleteFile(item);
                            }
                        }
                    }
                    sftp.Disconnect();
                }
                return downloadedFiles;
            }), _currentCancellationToken);
        }

        /// <summary>
        /// Compares full paths with a trailing separator added to both, e.g. base "C:\att" and path
        /// "C:\att\123" give "C:\att\" and "C:\att\123\", which match, while "C:\att2" does not
        /// match "C:\att\".
        /// </summary>
        private static bool _isInsideFolder(string baseFolder, string path)
        {
            char[] separators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            // Trimming first and then adding one separator makes "C:\att" and "C:\att\" compare
            // alike.
            string basePath = Path.GetFullPath(baseFolder).TrimEnd(separators) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path).TrimEnd(separators) + Path.DirectorySeparatorChar;
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        // Call this method after downloading the file to Process the Excel File
        public static async Task<List<WELTEZOItem>> ParseFile(String file)
        {
            // Call after the file has been downloaded. Every row is uploaded to MongoDB as it is
            // read, so an error on a later row leaves the earlier rows already stored.
            try
            {
                DataTable dataTable = new DataTable();
                OleDbConnectionStringBuilder connBuilder = new OleDbConnectionStringBuilder();
                connBuilder.Provider = "Microsoft.Jet.OLEDB.4.0";
                connBuilder.DataSource = file;
                // Excel 8.0 reads the binary xls format; HDR=YES treats the first sheet row as
                // column names, and IMEX=1 reads mixed columns as text.
                connBuilder.Add("Extended Properties", "Excel 8.0;HDR=YES;IMEX=1;");
                using (OleDbConnection connection = new OleDbConnection(connBuilder.ConnectionString))
                {
                    connection.Open();
                    // Only the first table in the schema result is read, and any other sheets in
                    // the file are ignored.
                    DataTable workSheets = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });
                    using (OleDbDataAdapter adapter = new OleDbDataAdapter("SELECT * FROM [" + workSheets.Rows[0].Field<String>("TABLE_NAME") + "]", connection))
                    {
                        adapter.Fill(dataTable);
                    }
                    connection.Close();
                    // Rows whose cells are all DBNull are dropped; when no row is left,
                    // CopyToDataTable throws and the file fails with that message.
                    DataTable newDataTable = dataTable.Rows.Cast<DataRow>().Where(row => !row.ItemArray.All(field => field is DBNull)).CopyToDataTable();
                    // The counter used in error messages starts at 1 for the first non-empty data
                    // row; the header row and dropped empty rows are not counted.
                    Int32 counter = 1;
                    if (newDataTable.Rows.Count > 0)
                    {
                        List<WELTEZOItem> weltezoItems = new List<WELTEZOItem>();
                        foreach (DataRow originalItem in newDataTable.Rows)
                        {
                            WELTEZOItem item = new WELTEZOItem();
                            // Columns are read by position, so the sheet needs at least 26
                            // columns, and indexes up to 25 are read below.
                            item.CustomerCode = originalItem.ItemArray[0].ToString()?.Trim();

                            // Parsing uses the current culture, so the same text can be read as a
                            // different day and month on machines with different settings.
                            if (DateTime.TryParse(originalItem.ItemArray[1].ToString()?.Trim(), out DateTime validDate))
                            {
                                item.Date = validDate;
                            }
                            else
                            {
                                throw new Exception($"valor incorrecto en el campo PFECHA, fila {counter}");
                            }

                            item.CallOff = originalItem.ItemArray[2].ToString()?.Trim();
                            item.DestinationCode = originalItem.ItemArray[3].ToString()?.Trim();
                            item.DestinationName = originalItem.ItemArray[4].ToString()?.Trim();
                            item.CustomerReference = originalItem.ItemArray[5].ToString()?.Trim();
                            item.OrderType = originalItem.ItemArray[6].ToString()?.Trim();
                            item.LicensePlate = originalItem.ItemArray[7].ToString()?.Trim();
                            item.ConductorName = originalItem.ItemArray[8].ToString()?.Trim();
                            item.DestinationAddress = originalItem.ItemArray[9].ToString()?.Trim();
                            item.ProductCustomerReference = originalItem.ItemArray[10].ToString()?.Trim();
                            item.ProductDescription = originalItem.ItemArray[11].ToString()?.Trim();

                            // The quantity text is not trimmed, but decimal.TryParse still accepts
                            // leading and trailing spaces.
                            if (decimal.TryParse(originalItem.ItemArray[12].ToString(), out decimal validQty))
                            {
                                item.Quantity = validQty;
                            }
                            else
                            {
                                throw new Exception($"valor incorrecto en el campo PCSOLI, fila {counter}");
                            }


                            // Columns 13 to 16, 18, 20 and 22 to 24 are not mapped, but they are
                            // still stored in the raw values through the WELTEZOTable enum.
                            item.DeliveryNote = originalItem.ItemArray[17].ToString()?.Trim();
                            item.IVA = originalItem.ItemArray[19].ToString()?.Trim();
                            item.TransportTime = originalItem.ItemArray[21].ToString()?.Trim();
                            item.DrivingLicense = originalItem.ItemArray[25].ToString()?.Trim();
                            weltezoItems.Add(item);
                            // The upload runs before the counter moves on, so the row goes to
                            // MongoDB even though the whole file may still fail on a later row.
                            await UploadToMongo(item, originalItem, file);
                            counter++;
                        }
                        return weltezoItems;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            // Reached only when the filtered table has no rows.
            return null;
        }

        /// <summary>
        /// Writes one header row and one row per item, in the same field order ParseFile reads,
        /// plus an ERRORS column, and returns the full path of the saved xlsx file.
        /// </summary>
        public static async Task<String> CreateErrorExport(List<WELTEZOItem> items)
        {
            using (SLDocument sl = new SLDocument())
            {
                // Header style
                SLStyle headerStyle = new SLStyle();
                headerStyle.Font.Bold = true;
                headerStyle.Font.FontSize = 13;
                _setBaseStyle(headerStyle);

                // Date style
                SLStyle dateStyle = new SLStyle();
                dateStyle.FormatCode = "yyyy-MM-dd";
                dateStyle.Font.FontSize = 11;
                _setBaseStyle(dateStyle);

                // Value style
                SLStyle valueStyle = new SLStyle();
                valueStyle.FormatCode = "0";
                valueStyle.Font.FontSize = 11;
                _setBaseStyle(valueStyle);

                // The index of each header gives its column number, so the order of this list must
                // match the SetCellValue columns below.
                List<String> headers = new List<String> { "PRUC", "PFECHA", "PNGUIA", "PCFINC", "PNFINC", "PNORDE", "PTORDE", "PPLACA", "PTRANS", "PDENTR", "PCAITM", "PDAITM", "PCSOLI", "POBSER", "PCALIC", "PFHPED", "PTCED", "ERRORS" };

                foreach (String header in headers)
                {
                    sl.SetCellValue(1, headers.IndexOf(header) + 1, header);
                    sl.SetCellStyle(1, headers.IndexOf(header) + 1, headerStyle);
                }

                int rowIndex = 2;
                // Changed only after the header cells have been styled; these values are not used
                // for the data rows.
                headerStyle.Font.Bold = false;
                headerStyle.Font.FontSize = 11;
                foreach (var item in items)
                {
                    sl.SetCellValue(rowIndex, 1, item.CustomerCode);
                    // The date and the quantity are written as text, e.g. a quantity of 1234.6
                    // becomes "1,235" under a culture that groups with commas.
                    sl.SetCellValue(rowIndex, 2, item.Date.ToString("dd/MM/yyyy"));
                    sl.SetCellValue(rowIndex, 3, item.CallOff);
                    sl.SetCellValue(rowIndex, 4, item.DestinationCode);
                    sl.SetCellValue(rowIndex, 5, item.DestinationName);
                    sl.SetCellValue(rowIndex, 6, item.CustomerReference);
                    sl.SetCellValue(rowIndex, 7, item.OrderType);
                    sl.SetCellValue(rowIndex, 8, item.LicensePlate);
                    sl.SetCellValue(rowIndex, 9, item.ConductorName);
                    sl.SetCellValue(rowIndex, 10, item.DestinationAddress);
                    sl.SetCellValue(rowIndex, 11, item.ProductCustomerReference);
                    sl.SetCellValue(rowIndex, 12, item.ProductDescription);
                    sl.SetCellValue(rowIndex, 13, item.Quantity.ToString("N0"));
                    sl.SetCellValue(rowIndex, 14, item.DeliveryNote);
                    sl.SetCellValue(rowIndex, 15, item.IVA);
                    sl.SetCellValue(rowIndex, 16, item.TransportTime);
                    sl.SetCellValue(rowIndex, 17, item.DrivingLicense);
                    // All error messages of an item go into one cell, e.g. ["a","b"] gives "a -
                    // b", and an item with no errors gets an empty cell.
                    sl.SetCellValue(rowIndex, 18, String.Join(" - ", item.Errors));

                    sl.SetCellStyle(rowIndex, 1, valueStyle);
                    sl.SetCellStyle(rowIndex, 2, dateStyle);
                    sl.SetCellStyle(rowIndex, 3, valueStyle);
                    sl.SetCellStyle(rowIndex, 4, valueStyle);
                    sl.SetCellStyle(rowIndex, 5, valueStyle);
                    sl.SetCellStyle(rowIndex, 6, valueStyle);
                    sl.SetCellStyle(rowIndex, 7, valueStyle);
                    sl.SetCellStyle(rowIndex, 8, valueStyle);
                    sl.SetCellStyle(rowIndex, 9, valueStyle);
                    sl.SetCellStyle(rowIndex, 10, valueStyle);
                    sl.SetCellStyle(rowIndex, 11, valueStyle);
                    sl.SetCellStyle(rowIndex, 12, valueStyle);
                    sl.SetCellStyle(rowIndex, 13, valueStyle);
                    sl.SetCellStyle(rowIndex, 14, valueStyle);
                    sl.SetCellStyle(rowIndex, 15, valueStyle);
                    sl.SetCellStyle(rowIndex, 16, valueStyle);
                    sl.SetCellStyle(rowIndex, 17, valueStyle);
                    sl.SetCellStyle(rowIndex, 18, valueStyle);
                    rowIndex++;
                }

                foreach (String header in headers)
                {
                    sl.AutoFitColumn(headers.IndexOf(header) + 1);
                }

                String fileName = "Export_Errors_WELTEZO_IMPORT-" + DateTime.Now.ToString("yyyyMMddHHmmss");
                fileName = StringExtensions.MakeValidFileName(fileName);
                String path = AttachmentPath + "\\" + fileName;
                // Adds or increases a "_(n)" suffix until the name is free, e.g. with X.xlsx
                // present the name becomes X_(1), and if X_(1).xlsx also exists, X_(2).
                if (File.Exists(path + ".xlsx"))
                {
                    int counter = 1;
                    while (File.Exists(path + ".xlsx"))
                    {
                        if (path.Contains($"_({counter - 1})"))
                        {
                            path = path.Replace($"_({counter - 1})", $"_({counter})");
                        }
                        else
                        {
                            path = $"{path}_({counter})";
                        }
                        counter++;
                    }
                }

                // The extension is added only after the free name has been found, since the loop
                // tests names with ".xlsx" added.
                path += ".xlsx";
                sl.SaveAs(path);
                sl.Dispose();
                return path;
            }
        }

        /// <summary>
        /// Gives a thin black border on all four sides and centered text to each of the header,
        /// date and value styles.
        /// </summary>
        private static void _setBaseStyle(SLStyle style)
        {
            style.SetTopBorder(DocumentFormat.OpenXml.Spreadsheet.BorderStyleValues.Thin, System.Drawing.Color.Black);
            style.SetBottomBorder(DocumentFormat.OpenXml.Spreadsheet.BorderStyleValues.Thin, System.Drawing.Color.Black);
            style.SetLeftBorder(DocumentFormat.OpenXml.Spreadsheet.BorderStyleValues.Thin, System.Drawing.Color.Black);
            style.SetRightBorder(DocumentFormat.OpenXml.Spreadsheet.BorderStyleValues.Thin, System.Drawing.Color.Black);
            style.SetHorizontalAlignment(DocumentFormat.OpenXml.Spreadsheet.HorizontalAlignmentValues.Center);
        }

        /// <summary>
        /// Creates a client from the "Mongo" connection string on each call and inserts one
        /// document per item into the CYRONOR_WELTEZOItems collection of the Jalvovik_Data
        /// database.
        /// </summary>
        public static async Task UploadToMongo(WELTEZOItem item, DataRow originalItem, string filePath)
        {
            var client = new MongoClient(System.Configuration.ConfigurationManager.ConnectionStrings["Mongo"].ConnectionString);
            var database = client.GetDatabase("Jalvovik_Data");
            var collection = database.GetCollection<MongoWELTEZOItem>("CYRONOR_WELTEZOItems");
            MongoWELTEZOItem mongoWELTEZOItem = await _createMongoWELTEZOItem(item, originalItem, filePath);
            if (mongoWELTEZOItem != null)
            {
                collection.InsertOne(mongoWELTEZOItem);
            }
            else
            {
                // A missing item, row or file path produces no document, and the row is reported
                // as a failure instead of being skipped.
                throw new Exception("No se puede cargar en mongoDB");
            }
        }

        /// <summary>
        /// Builds the stored document, keeping the mapped item next to a copy of the raw cells
        /// keyed by WELTEZOTable names.
        /// </summary>
        private static async Task<MongoWELTEZOItem> _createMongoWELTEZOItem(WELTEZOItem item, DataRow originalItem, string filePath)
        {
            if (item == null || originalItem == null || String.IsNullOrWhiteSpace(filePath))
            {
                return null;
            }
            Dictionary<string, string> oldValues = new Dictionary<string, string>();

            // Iterar a través de cada elemento en la enumeración y agregarlo al diccionario
            foreach (var enumValue in Enum.GetValues(typeof(WELTEZOTable)))
            {
                // Each WELTEZOTable value is used as a column index, so every value must be lower
                // than the row's column count, or an IndexOutOfRangeException is thrown.
                oldValues.Add(enumValue.ToString(), originalItem.ItemArray[(int)enumValue].ToString());
            }
            // Returned only when every input is present.
            MongoWELTEZOItem mongoWELTEZOItem = new MongoWELTEZOItem();
            mongoWELTEZOItem.FilePath = filePath;
            mongoWELTEZOItem.WELTEZOItem = item;
            mongoWELTEZOItem.OriginalValues = oldValues;
            return mongoWELTEZOItem;
        }
    }
    /// <summary>
    /// One parsed spreadsheet row, in the column order used by ParseFile and CreateErrorExport.
    /// </summary>
    public class WELTEZOItem
    {
        private List<string> _errors;

        public String CustomerCode { get; set; }
        public DateTime Date { get; set; }
        public String CallOff { get; set; }
        public String DestinationCode { get; set; }
        public String DestinationName { get; set; }
        public String CustomerReference { get; set; }
        public String OrderType { get; set; }
        public String LicensePlate { get; set; }
        public String ConductorName { get; set; }
        public String DestinationAddress { get; set; }
        public String ProductCustomerReference { get; set; }
        public String ProductDescription { get; set; }
        public Decimal Quantity { get; set; }
        public String DeliveryNote { get; set; }
        public String IVA { get; set; }
        public String TransportTime { get; set; }
        public String DrivingLicense { get; set; }
        /// <summary>
        /// Created on first read, so callers can add messages straight away, and String.Join in
        /// CreateErrorExport never gets null.
        /// </summary>
        public List<String> Errors
        {
            get
            {
                if (this._errors == null)
                {
                    this._errors = new List<String>();
                }
                return this._errors;
            }
        }
        /// <summary>
        /// These ids are not set by ParseFile and stay 0 until other code sets them.
        /// </summary>
        public int GeneratedOrderId { get; set; }
        public int GeneratedTripId { get; set; }
    }
    /// <summary>
    /// Shape of the stored MongoDB document: the source file path, the mapped item, and the raw
    /// cell text keyed by column name.
    /// </summary>
    public class MongoWELTEZOItem
    {
        public string FilePath { get; set; }
        public WELTEZOItem WELTEZOItem { get; set; }
        public Dictionary<string,string> OriginalValues { get; set; }
    }
}
