/*
 * Exports one product as a separator-delimited text file. SyncPendingProduct opens a database
 * context and reads two row sets for the product through table functions, GEN first and CON
 * second. _generateCsv writes both sets into one temporary file, copies it to BaseHelper.Path and,
 * when set, to BaseHelper.BackupPath, then deletes the temporary file. Each stage wraps its
 * failures in a new exception that keeps only the inner message.
 */
using ERP.Database;
using ERP.Domain;
using System.Data;
using System.Data.Common;
using System.Text;

namespace CyroNor.Esolver.Requests.Products
{
    public static class Helper
    {
        /// <summary>
        /// Contains no awaits, so all the database and file work runs on the caller's thread before
        /// the returned task completes. Any failure reaches the caller as an EsolverExceptions
        /// whose message text comes from the inner exception.
        /// </summary>
        public static async Task SyncPendingProduct(int productId)
        {
            using (ErpDatabaseContainer dbContext = new ErpDatabaseContainer(ERP.Domain.DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
            {
                try
                {
                    // The order here is the order in the file: every GEN row is written before any
                    // CON row.
                    DataTable GEN = _getDataTable(dbContext, "GEN", productId);
                    DataTable CON = _getDataTable(dbContext, "CON", productId);

                    _generateCsv(dbContext, GEN, CON, productId);
                }
                catch (Exception ex)
                {
                    throw new EsolverExceptions("Error on executing Esolver_WriteProductTransaction", ex.Message);
                }
            }

            return;
        }

        /// <summary>
        /// Reads the rows of dbo.ESOLVER_Get{rowType} for one product into a table named after
        /// rowType, so "CON" queries dbo.ESOLVER_GetCON. Only the product id is bound as a
        /// parameter. rowType becomes part of the function name in the SQL text.
        /// </summary>
        private static DataTable _getDataTable(ErpDatabaseContainer dbContext, string rowType, int productId)
        {
            DataTable dt = new DataTable(rowType);
            // Opens the connection only when it is not already open, and closes it later only in
            // that case, so a connection the context already had open stays open.
            var isClosed = dbContext.Database.Connection.State != ConnectionState.Open;
            if (isClosed)
            {
                dbContext.Database.Connection.Open();
            }

            try
            {
                using (var command = dbContext.Database.Connection.CreateCommand())
                {
                    command.CommandText = $"SELECT * FROM dbo.ESOLVER_Get{rowType}(@p0)";
                    command.CommandType = System.Data.CommandType.Text;

                    var p0 = command.CreateParameter();
                    p0.ParameterName = "@p0";
                    p0.Value = productId;
                    command.Parameters.Add(p0);

                    // Attaches the context's current transaction to the command, so the query runs
                    // inside any transaction the context has begun.
                    var currentTransaction = dbContext.Database.CurrentTransaction;
                    if (currentTransaction != null)
                    {
                        command.Transaction = currentTransaction.UnderlyingTransaction;
                    }

                    using (var dataReader = command.ExecuteReader())
                    {
                        // The columns come from the reader's schema, so the function's column
                        // order becomes the field order on each line of the file.
                        dt.Load(dataReader);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error on executing ESOLVER_Get{rowType}: {ex.Message}");
            }

            if (isClosed)
            {
                dbContext.Database.Connection.Close();
            }

            return dt;
        }


        /// <summary>
        /// First() throws when no product has this id, and that error surfaces through the catch
        /// below.
        /// </summary>
        private static void _generateCsv(ErpDatabaseContainer dbContext, DataTable GEN, DataTable CON, int productId)
        {
            try
            {
                string fileName = string.Empty;
                var product = dbContext.Products.Where(x => x.Id == productId)
                                          .Select(x => new
                                          {
                                              ProductGroupCode = x.ProductGroup.Code,
                                              x.Code
                                          })
                                          .First();

                // Group code "GR" and product code "X1" give a name of the form ART_GR_X1_
                // followed by the local time as 17 digits down to milliseconds, a dot and
                // BaseHelper.Extension.
                fileName = $"ART_{product.ProductGroupCode}_{product.Code}_{DateTime.Now:yyyyMMddHHmmssfff}." + BaseHelper.Extension;
                var tmpFilePath = Path.Combine(Path.GetTempPath(), fileName);
                // Passing false replaces any existing file of that name, and UTF8Encoding(true)
                // writes a byte order mark at the start.
                using (StreamWriter streamWriter = new StreamWriter(tmpFilePath, false, new UTF8Encoding(true)))
                {
                    _writeCsvFromDataTable(streamWriter, GEN);
                    _writeCsvFromDataTable(streamWriter, CON);
                }

                // The file is fully written and closed before either copy starts. File.Copy
                // without the overwrite flag throws if the target name already exists.
                File.Copy(tmpFilePath, Path.Combine(BaseHelper.Path, fileName));
                if (!string.IsNullOrEmpty(BaseHelper.BackupPath))
                {
                    File.Copy(tmpFilePath, Path.Combine(BaseHelper.BackupPath, fileName));
                }

                File.Delete(tmpFilePath);
            }
            catch (Exception ex)
            {
                throw new Exception($"Error on executing _generateCsv: {ex.Message}");
            }
        }

        /// <summary>
        /// Writes one line per row, joining fields with BaseHelper.Separator. DBNull.ToString()
        /// returns an empty string, so database nulls become empty fields, as real nulls do. A row
        /// (5, DBNull, "x") with separator ";" gives 5;;x. Other values use ToString() under the
        /// current culture.
        /// </summary>
        private static void _writeCsvFromDataTable(StreamWriter streamWriter, DataTable dataTabe)
        {
            foreach (DataRow row in dataTabe.Rows)
            {
                var rowList = new List<string>();
                foreach (var item in row.ItemArray)
                {
                    rowList.Add(item?.ToString() ?? string.Empty);
                }

                streamWriter.WriteLine(string.Join(BaseHelper.Separator, rowList));
            }
        }
    }
}
