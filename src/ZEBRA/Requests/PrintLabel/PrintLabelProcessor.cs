/*
 * Sends ZPL labels for a print request to a Zebra printer over raw TCP. PrintLabel resolves the
 * deposit code, either from the request or from the applicant's employee deposit link. It then
 * picks a reachable printer for that deposit from ZebraPrintersMap.xml and dispatches on
 * RequestName to one of three handlers, which load pallets through the shared EF context. Each
 * handler finds a .zpl template per product group code, fills its {placeholders} from pallet
 * properties once per pallet and sends the results over one connection. Handlers return error text
 * instead of throwing, and PrintLabel joins that text into a single ZEBRAException.
 */
using ERP.Database;
using ERP.Database.Authentication;
using ERP.Domain.Components;
using ERP.Domain.Components.Exporter;
using ERP.Domain.DatabaseContextManager;
using ERP.Domain.Utilities;
using ERP.Domain.Utilities.MathExtensions;
using Infralution.Localization.Wpf;
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using PrinterModel = CyroNor.ZEBRA.Printers.Printer;

namespace CyroNor.ZEBRA.Requests.PrintLabel
{
	using Properties = Infralution.Localization.Wpf.Properties;

	public static class PrintLabelProcessor
	{
		#region Public Methods

		/// <summary>
		/// Prints the labels requested by the connection.
		/// </summary>
		public static async Task PrintLabel(CyroNorion cyroNorion)
		{
			// Fails before any file or database work when the service is not connected.
			if (!BaseHelper.IsConnected)
			{
				throw new ZEBRAException(string.Empty, Properties.Resources.ResourceManager.GetString("ZEBRA.ServiceIsNotActive.Text"));
			}

			// The map file and the .zpl templates share the client templates folder; without the
			// map the request stops here.
			var printersMapFilePath = $@"{SolmelioAssetsManager.GetClientZEBRATemplatesPath()}\ZebraPrintersMap.xml";
			if (!File.Exists(printersMapFilePath))
			{
				throw new ZEBRAException(string.Empty, Properties.Resources.ResourceManager.GetString("WMSAutoDocs.MissingPrintersMapFile.Text"));
			}

			var depositCode = cyroNorion.ImportCode;
			var errors = new List<string>();
			#region Execution Context Block.

			using (var dbContext = new ErpDatabaseContainer(ConnectionStringsManager.SelectedConnectionString))
			{
				// Lazy loading must stay on, and the context must stay open until the handlers
				// finish, because they walk transaction rows and Pallet.Product.ProductGroup
				// navigations through it.
				dbContext.Configuration.LazyLoadingEnabled = true;

				// With no ImportCode on the request, the deposit comes from the applicant: user
				// id, then authentication row, then employee id, then the employee-deposit link
				// for the selected database, then the deposit code.
				if (string.IsNullOrWhiteSpace(depositCode))
				{
					using (var authContext = new AuthenticationDatabaseContainer())
					{
						// A missing or deleted authentication row yields 0, which skips the
						// deposit lookup and ends in the missing deposit error below.
						var employeeId = authContext.AuthenticationEntities.FirstOrDefault(x => !x.isDeleted && x.UserId == cyroNorion.ApplicantUserId)
														?.TableRecordId ?? 0;
						if (!MathExtensions.IsNullOrZero(employeeId))
						{
							var depositAssociated = authContext.EmployeesDeposits
								.Where(x => !x.isDeleted && x.EmployeeId == employeeId &&
											x.DatabaseId == ConnectionStringsManager.SelectedDatabase.Id)
								.FirstOrDefault();

							if (depositAssociated != null)
							{
								// A deposit link to a deposit row that is absent leaves no code.
								depositCode = dbContext.Deposits.FirstOrDefault(x => x.Id == depositAssociated.TableRecordId)?.Code;
								// The resolved code is also stored on the request object.
								cyroNorion.ImportCode = depositCode;
							}
						}
					}
				}

				if (string.IsNullOrWhiteSpace(depositCode))
				{
					throw new ZEBRAException(string.Empty, Properties.Resources.ResourceManager.GetString("Default.Messages.SaveError.MissingDeposit.Text"));
				}

				// A null printer covers an unreadable map, an unknown deposit and no reachable
				// printer alike; all give the same error.
				var depositPrinter = await _getPrinter(printersMapFilePath, depositCode);
				if (depositPrinter == null || string.IsNullOrWhiteSpace(depositPrinter.Location))
				{
					throw new ZEBRAException(string.Empty, Properties.Resources.ResourceManager.GetString("WMSAutoDocs.MissingPrinter.Text"));
				}

				depositCode = $"{depositCode}-{depositPrinter.Name}";


				try
				{
					// RequestName is compared exactly; a name matching none of the three prints
					// nothing and the method returns without error.
					if (cyroNorion.RequestName == "PrintLabelSingle")
					{
						var result = await _printLabelSingle(cyroNorion, depositPrinter, dbContext);
						if (!string.IsNullOrWhiteSpace(result))
						{
							errors.Add(result);
						}
					}

					if (cyroNorion.RequestName == "PrintLabelRow")
					{
						var result = await _printLabelRow(cyroNorion, depositPrinter, dbContext);
						if (!string.IsNullOrWhiteSpace(result))
						{
							errors.Add(result);
						}
					}

					if (cyroNorion.RequestName == "PrintLabel")
					{
						var result = await _printLabel(cyroNorion, depositPrinter, dbContext);
						if (!string.IsNullOrWhiteSpace(result))
						{
							errors.Add(result);
						}
					}
				}
				catch (ZEBRAException ex)
				{
					// Handlers return their own failures as text, so only a ZEBRAException
					// escaping them is caught here and tagged with the ERROR prefix.
					errors.Add(@"ERROR: " + (ex.SolmelioMessage ?? ex.Message));
				}

				if (errors.Any())
				{
					// Every collected message leaves as one exception, joined by ';'.
					throw new ZEBRAException(string.Empty, string.Join(";", errors));
				}
			}

			#endregion Execution Context Block.
		}
	    #endregion Public Methods

		#region Private Methods

		#region Printer Check

		/// <summary>
		/// Picks the deposit's printer: the first IsDefault entry if it answers on port 9100,
		/// otherwise the first entry in list order that answers. Any exception while reading or
		/// querying the map returns null instead of propagating.
		/// </summary>
		private static async Task<PrinterModel> _getPrinter(string filename, string depositCode)
		{
			// Create an instance of the XmlSerializer class
			var serializer = new XmlSerializer(typeof(Printers.PrintersMap));
			try
			{
				// Deserialize the XML data to the printers map
				Printers.PrintersMap printersMap;
				using (var reader = XmlReader.Create(filename))
				{
					printersMap = (Printers.PrintersMap)serializer.Deserialize(reader);
				}

				// Look up the printers of the deposit
				if (printersMap != null)
				{
					// Deposit codes are matched exactly and case-sensitively; the first matching
					// Deposit element wins.
					var depositPrinters = printersMap.Deposits
						.Where(x => x.Code == depositCode)
						.Select(x => x.Printers)
						.FirstOrDefault();

					if (depositPrinters == null)
					{
						return null;
					}

					var defaultPrinter = depositPrinters.PrinterList.FirstOrDefault(x => x.IsDefault);
					if (defaultPrinter != null)
					{
						// check if the default printer is reachable
						var printerConnected = await _testTcpPort(defaultPrinter.Location);
						if (printerConnected)
						{
							return defaultPrinter;
						}

						// if defualt printer is not available, search for another one
						return (await _getFirstAvailablePrinter(depositPrinters.PrinterList));
					}

					// if not exist default printer, search for the first available printer
					return (await _getFirstAvailablePrinter(depositPrinters.PrinterList));
				}

				return null;
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Probes printers one at a time in list order, so n unreachable entries cost about n × 5
		/// seconds; returns null for a null list or when none connect.
		/// </summary>
		private static async Task<PrinterModel> _getFirstAvailablePrinter(List<PrinterModel> printerList)
		{
			if (printerList == null)
			{
				return null;
			}

			foreach (var printer in printerList)
			{
				var connected = await _testTcpPort(printer.Location);
				if (connected)
				{
					return printer;
				}
			}

			return null;
		}

		/// <summary>
		/// The client exists only for this probe and is disposed as soon as the test ends.
		/// </summary>
		private static async Task<bool> _testTcpPort(string ip, int port = 9100)
		{
			using (TcpClient client = new TcpClient())
			{
				return await _testTcpPort(ip, client, port);
			}
		}

		private static async Task<bool> _testTcpPort(string ip, TcpClient client, int port = 9100)
		{
			try
			{
				var connectTask = client.ConnectAsync(ip, port);
				var timeoutTask = Task.Delay(5000); // 5 seconds timeout
				// Whichever task finishes first decides: if the 5 second delay wins the result is
				// false. A failed connect leaves Connected false, and exceptions thrown by
				// ConnectAsync reach the catch; both give false.
				var completedTask = await Task.WhenAny(connectTask, timeoutTask);
				return completedTask != timeoutTask && client.Connected;
			}
			catch
			{
				return false;
			}
		}
		#endregion Printer Check

		#region Print Operations
		/// <summary>
		/// Reads the template, expands it once per pallet and sends all copies. Returns empty on
		/// success, otherwise the parse error behind the template error text, or the send error.
		/// </summary>
		private static async Task<string> _performPrint(string template, List<Pallet> pallets, PrinterModel printer)
		{
			var content = System.IO.File.ReadAllText(template);
			var parsedTemplates = await _replaceVars(content, pallets);

			if (!string.IsNullOrWhiteSpace(parsedTemplates.ErrorMsg))
			{
				return $"{Properties.Resources.ResourceManager.GetString("ZEBRA.ErrorInParsingTemplate.Text")} ({parsedTemplates.ErrorMsg})";
			}

			var printerResult = await _print(parsedTemplates.parsedTemplates, printer);
			if (!string.IsNullOrWhiteSpace(printerResult))
			{
				return printerResult;
			}

			return string.Empty;
		}

		/// <summary>
		/// All labels go over a single connection, in list order and UTF-8 encoded, before the
		/// stream is flushed.
		/// </summary>
		private static async Task<string> _print(List<string> parsedTemplates, PrinterModel printer)
		{
			using (TcpClient client = new TcpClient())
		    {
				try
				{
					await client.ConnectAsync(printer.Location, 9100);
					using (NetworkStream stream = client.GetStream())
					{
						foreach (var parsedTemplate in parsedTemplates)
						{
							var sendTemplate = Encoding.UTF8.GetBytes(parsedTemplate);
							await stream.WriteAsync(sendTemplate, 0, sendTemplate.Length);
						}
						await stream.FlushAsync();
					}
					await Task.Delay(50);
					return string.Empty;
				}
				catch (Exception ex)
				{
					if (client.Connected)
					{
						client.Close();
					}
					// Connect and send failures come back as the exception message rather than as
					// an exception.
					return ex.Message;
				}
			}
		}

		/// <summary>
		/// Prints every live pallet of a product transaction grouped by product group code, with
		/// one template and one connection per group. Example: pallets in groups A, A and B give
		/// two sends, A.zpl with two labels and B.zpl with one. A failing group adds 'code:
		/// message' and the other groups still print.
		/// </summary>
		private static async Task<string> _printLabel(CyroNorion cyroNorion, PrinterModel printer, ErpDatabaseContainer dbContext)
		{
			try
			{
				var productTransaction = dbContext.ProductTransactions.Where(x => !x.IsDeleted && x.Id == cyroNorion.TableRecordId).FirstOrDefault();

				// A transaction whose rows are all deleted counts as not found. If the live rows
				// have no live pallets, the dictionary is empty and the method returns success
				// without printing.
				if (productTransaction == null || !productTransaction.ProductTransactionRows.Any(x => !x.IsDeleted))
				{
					return Properties.Resources.ResourceManager.GetString("ZEBRA.ItemNotFound.Text");
				}

				// get ProductTransacionRows grouped by product group
				var productGroupPallets = productTransaction.ProductTransactionRows.Where(x => !x.IsDeleted)
					.SelectMany(x => x.ProductTransactionRowPallets.Where(y => !y.IsDeleted))
					.GroupBy(x => x.Pallet.Product.ProductGroup.Code)
					.ToDictionary(x => x.Key, x => x.Select(y => y.Pallet).ToList());

				List<string> errors = new List<string>();
				foreach (var group in productGroupPallets)
				{
					var templatePath = await _getZEBRATemplate(group.Key);
					if (string.IsNullOrEmpty(templatePath))
					{
						errors.Add($"{group.Key}: {Properties.Resources.ResourceManager.GetString("ZEBRA.TemplateNotFound.Text")}");
					}
					else
					{
						var performPrintResult = await _performPrint(templatePath, group.Value, printer);
						if (!string.IsNullOrWhiteSpace(performPrintResult))
						{
							errors.Add($"{group.Key}: ({performPrintResult})");
						}
					}
				}

				if (errors.Any())
				{
					return string.Join(";", errors);
				}

				return string.Empty;
			}
			catch (Exception ex)
			{
				return ex.Message;
			}
		}

		/// <summary>
		/// Prints the live pallets of one transaction row with a single template, chosen from the
		/// first pallet's product group code, so every pallet of the row uses that group's
		/// template.
		/// </summary>
		private static async Task<string> _printLabelRow(CyroNorion cyroNorion, PrinterModel printer, ErpDatabaseContainer dbContext)
		{
			try
			{
				var productTransactionRow = dbContext.ProductTransactionRows.Where(x => !x.IsDeleted && x.Id == cyroNorion.TableRecordId).FirstOrDefault();

				if (productTransactionRow == null || !productTransactionRow.ProductTransactionRowPallets.Any(x => !x.IsDeleted))
				{
					return Properties.Resources.ResourceManager.GetString("ZEBRA.ItemNotFound.Text");
				}

				var palletsGrouped = productTransactionRow.ProductTransactionRowPallets.Where(x => !x.IsDeleted)
					.Select(x => x.Pallet).ToList();

				var templatePath = await _getZEBRATemplate(palletsGrouped.First().Product.ProductGroup.Code);
				if (string.IsNullOrEmpty(templatePath))
				{
					return $"{palletsGrouped.First().Product.ProductGroup.Code}: {Properties.Resources.ResourceManager.GetString("ZEBRA.TemplateNotFound.Text")}";
				}

				List<string> errors = new List<string>();
				var performPrintResult = await _performPrint(templatePath, palletsGrouped, printer);
				if (!string.IsNullOrWhiteSpace(performPrintResult))
				{
					errors.Add($"{performPrintResult}");
				}

				if (errors.Any())
				{
					return string.Join(";", errors);
				}

				return string.Empty;
			}
			catch (Exception ex)
			{
				return ex.Message;
			}
		}

		/// <summary>
		/// Prints one pallet looked up by id; on failure the message is prefixed with its group
		/// code and SSCC.
		/// </summary>
		private static async Task<string> _printLabelSingle(CyroNorion cyroNorion, PrinterModel printer, ErpDatabaseContainer dbContext)
		{
			try
			{
				var pallet = dbContext.Pallets.FirstOrDefault(x => x.Id == cyroNorion.TableRecordId);

				if (pallet == null)
				{
					return $"{Properties.Resources.ResourceManager.GetString("ZEBRA.ItemNotFound.Text")}";
				}

				var templatePath = await _getZEBRATemplate(pallet.Product.ProductGroup.Code);
				if (string.IsNullOrEmpty(templatePath))
				{
					return Properties.Resources.ResourceManager.GetString("ZEBRA.TemplateNotFound.Text");
				}

				var performPrintResult = await _performPrint(templatePath, new List<Pallet> { pallet }, printer);
				if (!string.IsNullOrWhiteSpace(performPrintResult))
				{
					return $"{pallet.Product.ProductGroup.Code} - {pallet.Sscc}: {performPrintResult}";
				}

				return string.Empty;
			}
			catch (Exception ex)
			{
				return ex.Message;
			}
		}

		/// <summary>
		/// The template path is '&lt;templates folder&gt;\&lt;product group code&gt;.zpl'; an empty
		/// string signals a missing file, and callers turn it into the template-not-found message.
		/// </summary>
		private static async Task<string> _getZEBRATemplate(string templateName)
		{
			var template = $@"{SolmelioAssetsManager.GetClientZEBRATemplatesPath()}\{templateName}.zpl";
			if (!File.Exists(template))
			{
				return string.Empty;
			}

			return template;
		}

		#endregion Print Operations

		#region String Parser

		/// <summary>
		/// Member names double as template syntax: placeholders are recognised by the literal text
		/// 'Truncate(' and 'Format(', so renaming a member changes which templates parse.
		/// </summary>
		private enum TemplateOperations
		{
			Truncate,
			Format
		}

		/// <summary>
		/// Collects every {...} in the template, in order and with duplicates, and splits off any
		/// operation argument. Example: '{Truncate(Sscc,10)}' gives '10', '{Format(Id,'D8')}' gives
		/// D8 once parentheses and quotes are stripped, and '{Sscc}' has no operation.
		/// </summary>
		private static async Task<List<(string placeHolder, TemplateOperations? placeHolderOperation, string placeHolderOperationValue)>> _getPlaceholdersFromString(string zplContent)
		{
			// Braces cannot nest, because the capture stops at the first '}'.
			var regex = new Regex(@"\{([^}]+)\}");
			var matches = regex.Matches(zplContent);
			var result = new List<(string placeHolder, TemplateOperations? placeHolderOperation, string placeHolderOperationValue)>();
			foreach (Match match in matches)
			{
				var placeHolder = match.Groups[1].Value;
				if (placeHolder.Contains($"{TemplateOperations.Truncate}("))
				{
					var placeHolderOperationValue = placeHolder.Replace(TemplateOperations.Truncate.ToString(), "").Replace("(", "")
						.Replace(")", "").Split(',')[1].Trim();
					result.Add((placeHolder, TemplateOperations.Truncate, placeHolderOperationValue));
				}
				else if (placeHolder.Contains($"{TemplateOperations.Format}("))
				{
					var placeHolderOperationValue = placeHolder.Replace(TemplateOperations.Format.ToString(), "").Replace("(", "")
						.Replace(")", "").Split(',')[1].Replace("'", "").Trim();
					result.Add((placeHolder, TemplateOperations.Format, placeHolderOperationValue));
				}
				else
				{
					result.Add((placeHolder, null, null));
				}
			}

			return result;
		}

		/// <summary>
		/// Returns the property path. For an operation it is the first argument, so
		/// 'Truncate(Product.Code,10)' gives 'Product.Code'; for a plain placeholder, only the text
		/// before any comma is kept.
		/// </summary>
		private static string _getCleanPlaceHolder(string dirtyString)
		{
			if (dirtyString.Contains($"{TemplateOperations.Truncate}(") || dirtyString.Contains($"{TemplateOperations.Format}("))
			{
				return dirtyString.Replace(TemplateOperations.Format.ToString(), "")
													.Replace(TemplateOperations.Truncate.ToString(), "")
													.Replace("(", "")
													.Replace(")", "")
													.Split(',')[0];
			}

			if (dirtyString.Contains(","))
			{
				return dirtyString.Substring(0, dirtyString.IndexOf(","));
			}

			return dirtyString;
		}

		/// <summary>
		/// Resolves a dotted path by reflection, one segment per recursion.
		/// 'Product.ProductGroup.Code' on a Pallet fails as a whole name, so Product is read and
		/// 'ProductGroup.Code' is resolved on it, and so on. A null along the way yields null, and
		/// the operation is applied only at the final property.
		/// </summary>
		private static string _getValueProperty(
			object element,
			(string placeHolder, TemplateOperations? placeHolderOperation, string placeHolderOperationValue) placeHolder)
		{
			object value = null;
			var placeHolderPath = _getCleanPlaceHolder(placeHolder.placeHolder);

			var property = element.GetType().GetProperty(placeHolderPath);
			if (property != null)
			{
				value = property.GetValue(element);
				if (!placeHolder.placeHolderOperation.HasValue)
				{
					return value?.ToString();
				}

				return _performTemplateAction(value, placeHolder);
			}
			var classPlaceHolder = placeHolderPath.Split('.')[0];
			value = element.GetType().GetProperty(classPlaceHolder).GetValue(element);
			var subPlaceHolder = string.Join(".", placeHolderPath.Split('.').AsEnumerable().Skip(1).ToArray());

			if (value == null)
			{
				return null;
			}

			return _getValueProperty(value, (subPlaceHolder, placeHolder.placeHolderOperation, placeHolder.placeHolderOperationValue));
		}

		/// <summary>
		/// Null values give empty text. Truncate keeps the first n characters: 'ABCDEFGHIJ' with 4
		/// gives 'ABCD', and shorter values pass unchanged. Format applies the pattern with the
		/// current culture when the value is IFormattable, e.g. Id 42 with 'D8' gives '00000042';
		/// otherwise it uses ToString. Any exception, such as a non-numeric length, gives null.
		/// </summary>
		private static string _performTemplateAction(object objectValue, (string placeHolder, TemplateOperations? placeHolderOperation, string placeHolderOperationValue) placeHolder)
		{
			try
			{
				if (objectValue == null)
				{
					return string.Empty;
				}

				if (placeHolder.placeHolderOperation.Value == TemplateOperations.Truncate)
				{
					//truncate
					var value = objectValue.ToString();
					var currentlength = value.Length;
					var parameterMax = int.Parse(placeHolder.placeHolderOperationValue);
					if (currentlength > parameterMax)
					{
						return value.Substring(0, parameterMax);
					}

					return value;
				}

				if (placeHolder.placeHolderOperation.Value == TemplateOperations.Format)
				{
					//format
					var value = placeHolder.placeHolderOperationValue;

					if (objectValue is IFormattable objWithFormat)
					{
						return objWithFormat.ToString(value, System.Globalization.CultureInfo.CurrentCulture);
					}

					return objectValue.ToString();
				}

				return null;
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// With no placeholders the template is sent once unchanged, whatever the pallet count.
		/// Otherwise each pallet gets one filled copy, so an empty pallet list sends nothing.
		/// </summary>
		private static async Task<(List<string> parsedTemplates, string ErrorMsg)> _replaceVars(string template, List<Pallet> pallets)
		{
			var parameters = await _getPlaceholdersFromString(template);

			if (parameters == null || !parameters.Any())
			{
				return (new List<string> { template }, string.Empty);
			}

			var result = new List<string>();

			foreach (var itemToPrint in pallets)
			{
				var resultTemplate = template;

				foreach (var placeHolder in parameters)
				{
					try
					{
						var value = _getValueProperty(itemToPrint, placeHolder);

						// A null value deletes the placeholder text, since string.Replace with a
						// null replacement removes matches. A repeated placeholder is fully
						// replaced on its first pass.
						resultTemplate = resultTemplate.Replace("{" + placeHolder.placeHolder + "}", value);
					}
					catch (Exception ex)
					{
						// One failing lookup aborts the whole batch: no labels are returned, only
						// the message.
						return (null, ex.Message);
					}
				}

				result.Add(resultTemplate);
			}

			return (result, string.Empty);
		}

		#endregion String Parser

		#endregion Private Methods
	}
}
