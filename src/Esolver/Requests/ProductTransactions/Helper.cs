/*
 * Exports one product transaction as a file for Esolver. SyncPendingTransaction reads header rows
 * from the database function ESOLVER_GetTES and copies their schema into a second table. For each
 * non-deleted row of the transaction, it then adds the rows returned by ESOLVER_GetRIG and
 * ESOLVER_GetAGE to that table. _generateCsv writes the header rows and then the detail rows to a
 * temporary file, copies it to BaseHelper.Path and to BackupPath when one is set, and deletes the
 * temporary file. Every failure is rethrown as EsolverExceptions with the inner message.
 */
using CyroNor.Esolver.Requests;
using ERP.Database;
using ERP.Domain;
using ERP.Domain.Components;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace CyroNor.Esolver.Requests.ProductTransactions
{
    public static class Helper
    {
        public static async Task SyncPendingTransaction(Int32 productTransactionId) {
            using (ErpDatabaseContainer dbContext = new ErpDatabaseContainer(ERP.Domain.DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString)) {
                try {
                    DataTable TES = _getDataTable(dbContext, "TES", productTransactionId);
                    // Clone copies only the TES columns, so each RIG and AGE row is added by
                    // position and must fit the TES column count and types, or Rows.Add throws.
                    DataTable RIG = TES.Clone();
                    foreach (Int32 ptrId in dbContext.ProductTransactionRows.Where(x => x.ProductTransactionId == productTransactionId && !x.IsDeleted).Select(x => x.Id)) {
                        foreach (DataRow dr in _getDataTableRow(dbContext, "RIG", ptrId)) {
                            // Within each transaction row, its RIG rows are added before its AGE
                            // rows, so each item's lines stay together in the output.
                            RIG.Rows.Add(dr.ItemArray);
                        }
                        foreach (DataRow dr in _getDataTableRow(dbContext, "AGE", ptrId)) {
                            RIG.Rows.Add(dr.ItemArray);
                        }
                    }
                    // Header rows are written before detail rows, so the file starts with the TES
                    // lines.
                    _generateCsv(dbContext, TES, RIG, productTransactionId);
                }
                catch (Exception ex)
                {
                    // Any inner failure, whether a query, file naming or copy, reaches the caller
                    // only as this single titled message.
                    throw new EsolverExceptions("Error on executing Esolver_WriteProductTransaction", ex.Message);
                }
            }
        }
        /// <summary>
        /// Runs SELECT * on the table-valued function dbo.ESOLVER_Get plus rowType, passing the
        /// transaction id, and loads the result into a DataTable named after rowType.
        /// </summary>
        private static DataTable _getDataTable(ErpDatabaseContainer dbContext, String rowType, Int32 productTransactionId)
        {
            var dataTable = new DataTable(rowType);
            // The connection is opened only when it was closed and is closed again at the end only
            // in that case, so a caller that already has it open keeps it open.
            var wasClosed = dbContext.Database.Connection.State != ConnectionState.Open;
            if (wasClosed)
                dbContext.Database.Connection.Open();
            try
            {
                using (var cmd = dbContext.Database.Connection.CreateCommand())
                {
                    cmd.CommandText = "SELECT * FROM dbo.ESOLVER_Get" + rowType + "(@p0)";
                    cmd.CommandType = CommandType.Text;
                    var parameter = cmd.CreateParameter();
                    parameter.ParameterName = "@p0";
                    parameter.Value = productTransactionId;
                    cmd.Parameters.Add(parameter);
                    // Joins the context's current transaction when there is one, so the query sees
                    // that transaction's uncommitted changes.
                    var tran = dbContext.Database.CurrentTransaction;
                    if (tran != null)
                        cmd.Transaction = tran.UnderlyingTransaction;

                    using (var r = cmd.ExecuteReader())
                    {
                        dataTable.Load(r);
                        foreach (DataColumn c in dataTable.Columns)
                        {
                            // Removes the string length limits that Load may copy from the result
                            // schema, so RIG and AGE values longer than the TES columns can still
                            // be added to the clone.
                            if (c.DataType == typeof(String)) {
                                c.MaxLength = -1;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error on executing ESOLVER_Get" + rowType + ": " + ex.Message);
            }
            if (wasClosed)
                dbContext.Database.Connection.Close();
            return dataTable;
        }
        /// <summary>
        /// Same query pattern as _getDataTable, keyed by a transaction row id, but it returns only
        /// the rows and leaves the string length limits in place.
        /// </summary>
        private static DataRowCollection _getDataTableRow(ErpDatabaseContainer dbContext, String rowType, Int32 productTransactionRowId)
        {
            var dataTable = new DataTable(rowType);
            var wasClosed = dbContext.Database.Connection.State != ConnectionState.Open;
            if (wasClosed)
                dbContext.Database.Connection.Open();
            try
            {
                using (var cmd = dbContext.Database.Connection.CreateCommand())
                {
                    cmd.CommandText = "SELECT * FROM dbo.ESOLVER_Get" + rowType + "(@p0)";
                    cmd.CommandType = CommandType.Text;
                    var parameter = cmd.CreateParameter();
                    parameter.ParameterName = "@p0";
                    parameter.Value = productTransactionRowId;
                    cmd.Parameters.Add(parameter);
                    var tran = dbContext.Database.CurrentTransaction;
                    if (tran != null)
                        cmd.Transaction = tran.UnderlyingTransaction;

                    using (var r = cmd.ExecuteReader())
                    {
                        dataTable.Load(r);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error on executing ESOLVER_Get" + rowType + ": " + ex.Message);
            }
            if (wasClosed)
                dbContext.Database.Connection.Close();
            return dataTable.Rows;
        }

        private static void _generateCsv(ErpDatabaseContainer dbContext, DataTable TES, DataTable RIG, Int32 productTransactionId)
        {
            try {
                String fileName = string.Empty;
                // The licensed company code chooses between two naming schemes, using the same
                // check as BaseHelper.Separator and Extension.
                if (ProductActivator.GetActiveLicenseData<String>("Customer.CompanyCode") == "IXVILIX")
                {
                    Int32 serieId = dbContext.ProductTransactions.Where(x => x.Id == productTransactionId).Select(x => x.SeriesId).FirstOrDefault().GetValueOrDefault();
                    String serie = string.Empty;
                    // Series id 4 gives the BRT prefix and 5 gives CRT; any other id, or a missing
                    // series (GetValueOrDefault gives 0), leaves the prefix empty, so the name
                    // starts with "_BB_DDT_".
                    if (serieId == 4) {
                        serie = "BRT";
                    }
                    if (serieId == 5)
                    {
                        serie = "CRT";
                    }
                    fileName = String.Format("{0}_BB_DDT_{1:yyyyMMddHHmmssfff}.{2}", serie, DateTime.Now, BaseHelper.Extension);
                }
                else {
                    // First throws when no transaction has this id, which surfaces as the
                    // _generateCsv error below.
                    String simpleDocumentNumber = dbContext.ProductTransactions.Where(x => x.Id == productTransactionId).Select(x => x.DocumentNumber).First();
                    // For example, document number 123 gives "DDT_123_" followed by the local time
                    // to the millisecond, then ".csv".
                    fileName = String.Format("DDT_{0}_{1:yyyyMMddHHmmssfff}.{2}", simpleDocumentNumber, DateTime.Now, BaseHelper.Extension);             
                }
                var tempFile = Path.Combine(Path.GetTempPath(), fileName);
                // The file is written as UTF-8 with a byte order mark, and the writer is closed
                // before the copies so the whole content is flushed.
                using (StreamWriter sw = new StreamWriter(tempFile, false, new UTF8Encoding(true)))
                {
                    _writeCsvFromDataTable(sw, TES);
                    _writeCsvFromDataTable(sw, RIG);
                }
                // File.Copy does not overwrite, so an existing file with the same name in the
                // target folder makes the export fail; the millisecond timestamp keeps names
                // apart.
                File.Copy(tempFile, Path.Combine(BaseHelper.Path, fileName));
                // The backup copy is optional and is skipped when BackupPath is empty.
                if (!String.IsNullOrEmpty(BaseHelper.BackupPath))
                {
                    File.Copy(tempFile, Path.Combine(BaseHelper.BackupPath, fileName));
                }
                // Reached only when both copies succeed; after a failure the temporary file stays
                // in the temp folder.
                File.Delete(tempFile);
            }
            catch (Exception ex) {
                throw new Exception("Error on executing _generateCsv: " + ex.Message);
            }
        }
        private static void _writeCsvFromDataTable(StreamWriter streamWriter, DataTable dataTable) {
            foreach (DataRow dr in dataTable.Rows)
            {
                List<String> lineArray = new List<string>();
                foreach (var value in dr.ItemArray)
                {
                    // Null values become empty fields; DBNull also converts to an empty string
                    // through ToString.
                    lineArray.Add(value?.ToString() ?? string.Empty);
                }
                // Fields are joined with no quoting, e.g. values 5, null and "A" give "5;;A" with
                // ";" and "5A" with the empty separator.
                streamWriter.WriteLine(String.Join(BaseHelper.Separator, lineArray));
            }
        }
    }
}
