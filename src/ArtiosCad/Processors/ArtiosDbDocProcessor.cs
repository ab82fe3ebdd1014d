/*
 * Imports design files from a configured folder into BOM projects. Each XML file is deserialized,
 * validated against the database, and written as additional fields, an attachment and a project
 * version holding either a single BOM or a multi-BOM with one component per design. ProcessAll
 * drives the batch and uses one context only for log rows, while _process opens its own context
 * and writes everything with one SaveChangesAsync at the end. Validation runs before any write to
 * that context and collects every problem into one aggregate exception. A file that fails is moved
 * aside, reported by mail and logged, and the batch rethrows all collected errors at the end.
 */
using CyroNor.ArtiosCad.Classes;
using ERP.Database;
using ERP.Domain;
using ERP.Domain.Utilities.MathExtensions;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Xml.Serialization;
using ERP.Domain.Extensions;

namespace CyroNor.ArtiosCad.Processors
{
    public static class ArtiosDbDocProcessor
	{
		/// <summary>
		/// Stamped as UserId on every BOM and multi-BOM created here, and passed to the status
		/// change on new BOMs.
		/// </summary>
		private const int ArtiosCadUserId = 1;
		/// <summary>
		/// Code of the placeholder product that each new BOM and multi-BOM points to;
		/// _getPrototypeProduct finds or creates it.
		/// </summary>
		private const string PrototypeProductCode = "SolmelioPrototype";

		/// <summary>
		/// Read from app settings on each access, so a changed setting applies on the next run.
		/// </summary>
		public static string Path => ERP.Domain.Components.AppSettings.GetValue("CyroNor.ArtiosCad.Path");

		/// <summary>
		/// Processes every file in the folder and throws only after all of them, so one bad file
		/// does not stop the rest. Each file gets a log row in CyroNorions, whether it is
		/// imported or rejected.
		/// </summary>
		public static async Task ProcessAll()
		{
			// Errors from all files, thrown together once the loop ends.
			List<ArtiosCadException> exceptions = new List<ArtiosCadException>();
			// This context only records the per-file log rows; _process saves its data through a
			// context of its own, so a failed import leaves no half-built entities here.
			using (ErpDatabaseContainer dbContext = new ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
			{
				// GetFiles lists only the top folder, not subfolders.
				foreach (FileInfo fileInfo in new DirectoryInfo(Path).GetFiles())
				{
					// Errors for this one file: its import failures plus any failures from moving
					// or mailing it in _reject.
					List<ArtiosCadException> rowsExceptions = new List<ArtiosCadException>();
					// Declared outside the try so the rejection mail receives the parsed document;
					// it stays null when parsing itself failed.
					ArtiosDbDoc artiosDbDoc = null;
					try
					{
						artiosDbDoc = _parseFile(fileInfo.FullName);
						await _process(artiosDbDoc);
						// Success row: Processed is true, the error message is empty and
						// ImportCode holds the full file path.
						dbContext.CyroNorions.Add(new CyroNorion
						{
							ApplicantUserId = 0,
							CyroNorClass = "ArtiosCad#ArtiosDbDocProcessor",
							TableRecordId = 0,
							Read = true,
							Processed = true,
							ImportCode = fileInfo.FullName,
							ErrorMessage = string.Empty
						});
						// Saved before the delete below, so a file is only removed once its log
						// row is written.
						await dbContext.SaveChangesAsync();
						// An imported file leaves the folder, so the next run does not import it again.
						fileInfo.Delete();
					}
					catch (Exception ex)
					{
						// An aggregate exception already carries titled entries; any other
						// exception, such as an XML parse error, becomes one generic entry holding
						// its message.
						if (ex is ArtiosCadExceptions)
							rowsExceptions.AddRange((ex as ArtiosCadExceptions).Exceptions);
						else
							rowsExceptions.AddRange(new ArtiosCadExceptions("Errore di elaborazione", ex.Message).Exceptions);

						// Runs before the log row is built because it appends its own move or mail
						// failures to rowsExceptions, which the log and the final throw then
						// include.
						_reject(fileInfo, artiosDbDoc, rowsExceptions);
						// The error message stores the entries as a JSON array of title and
						// message pairs.
						dbContext.CyroNorions.Add(new CyroNorion
						{
							ApplicantUserId = 0,
							CyroNorClass = "ArtiosCad#ArtiosDbDocProcessor",
							TableRecordId = 0,
							Read = true,
							Processed = false,
							ImportCode = fileInfo.FullName,
							ErrorMessage = JsonSerializer.Serialize(from x in rowsExceptions select new { x.Title, x.SolmelioMessage })
						});
						await dbContext.SaveChangesAsync();

						exceptions.AddRange(rowsExceptions);
					}
					artiosDbDoc = null;
				}
				// Thrown only after every file has been handled and logged.
				if (exceptions.Any()) throw new ArtiosCadExceptions(exceptions);
			}
		}

		/// <summary>
		/// Moves the file to the errors folder and sends the rejection mail. Each step is tried on
		/// its own, so a failed move still lets the mail go out, and failures are appended to
		/// rowsExceptions instead of thrown.
		/// </summary>
		private static void _reject(FileInfo fileInfo, ArtiosDbDoc artiosDbDoc, List<ArtiosCadException> rowsExceptions)
		{
			// If the move fails, the mail refers to the file's original path.
			string errorsPath = fileInfo.FullName;
			List<ArtiosCadException> procedureExceptions = new List<ArtiosCadException>();
			try
			{
				errorsPath = ArtiosCadManager.MoveToErrors(fileInfo);
			}
			catch (Exception ex)
			{
				procedureExceptions.Add(new ArtiosCadException("Spostamento nella cartella degli scarti fallito", ex.Message));
			}

			try
			{
				ArtiosCadManager.SendRejectionMail(errorsPath, artiosDbDoc, rowsExceptions);
			}
			catch (Exception ex)
			{
				procedureExceptions.Add(new ArtiosCadException("Invio della mail di rifiuto fallito", ex.Message));
			}
			rowsExceptions.AddRange(procedureExceptions);
		}

		/// <summary>
		/// Imports one file without the log row, move or delete done by ProcessAll; any validation
		/// error propagates to the caller.
		/// </summary>
		public static async Task<bool> Process(string filePath)
		{
			return await _process(_parseFile(filePath));
		}

		private static ArtiosDbDoc _parseFile(string filePath)
		{
			// Malformed XML makes Deserialize throw, which ProcessAll turns into a generic
			// rejection.
			XmlSerializer serializer = new XmlSerializer(typeof(ArtiosDbDoc));
			using (StreamReader reader = new StreamReader(filePath))
			{
				ArtiosDbDoc artiosDbDoc = (ArtiosDbDoc)serializer.Deserialize(reader);
				reader.Close();
				return artiosDbDoc;
			}
		}

		/// <summary>
		/// Validates the document, then writes fields, attachment and version into one context and
		/// saves once; it returns true on success and throws otherwise.
		/// </summary>
		private static async Task<bool> _process(ArtiosDbDoc artiosDbDoc)
		{
			if (artiosDbDoc == null || artiosDbDoc.Design == null)
				throw new ArtiosCadExceptions("Disegno mancante", "Il file non contiene il nodo DESIGN");

			List<Design> designs = artiosDbDoc.Designs;

			using (ErpDatabaseContainer dbContext = new ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
			{
				string bomProjectCode = artiosDbDoc.Design.Name;

				// Runs before any database query, so mismatched components are rejected without
				// touching the database.
				_checkSameVersion(designs);

				BomProject bomProject = await _getBomProject(dbContext, bomProjectCode);
				if (bomProject == null)
					throw new ArtiosCadExceptions("Progetto mancante", $"Il progetto {bomProjectCode} non esiste in Jalvovik");

				// Checked only after the project lookup, so a missing project is reported first.
				if (artiosDbDoc.Design.UserFieldDataList == null || artiosDbDoc.Design.UserFieldDataList.UserFieldData == null)
					throw new ArtiosCadExceptions("Campi utente mancanti", "Il file non contiene il nodo USERFIELDDATALIST");

				// Returns one quality per design, in the same order, or throws with the problems
				// of all designs together.
				List<Quality> qualities = await _checkDesigns(dbContext, designs);

				if (artiosDbDoc.Design.Designer != null)
				{
					// When both parts are null the result is " ", which the whitespace check
					// skips.
					string designerFullname = artiosDbDoc.Design.Designer.Name + " " + artiosDbDoc.Design.Designer.FirstName;
					if (!string.IsNullOrWhiteSpace(designerFullname))
					{
						// May create and commit the definition through a separate context before
						// this import is saved.
						int designerAdditionalFieldDefinitionId = await _getAdditionalFieldDefinitionId(dbContext, "Designer");
						await _addOrUpdateAdditionalField(dbContext, bomProject.Id, designerAdditionalFieldDefinitionId, designerFullname);
					}
				}

				foreach (UserFieldData userFieldData in artiosDbDoc.Design.UserFieldDataList.UserFieldData)
				{
					// Empty values are skipped, so an empty field in the file leaves any stored
					// value unchanged.
					if (!string.IsNullOrEmpty(userFieldData.Value))
					{
						int additionalFieldDefinitionId = await _getAdditionalFieldDefinitionId(dbContext, userFieldData.Desc);
						await _addOrUpdateAdditionalField(dbContext, bomProject.Id, additionalFieldDefinitionId, userFieldData.Value);
					}
				}

				if (artiosDbDoc.Design.Resource != null)
				{
					// The attachment type is found or created and committed at once; the
					// attachment itself waits for the save below.
					int attachmentTypeId = await _getAttachmentTypeId(dbContext, artiosDbDoc.Design.Resource.Path, artiosDbDoc.Design.Resource.RelPath);
					await _addOrUpdateAttachment(dbContext, bomProject.Id, attachmentTypeId, artiosDbDoc.Design.Resource.Path, artiosDbDoc.Design.Resource.RelPath);
				}

				await _addOrUpdateBomProjectVersion(dbContext, bomProject, designs, qualities);

				// The only save for this context: fields, attachment, version, BOMs and any new
				// prototype product are written together.
				int affectedRecordsCount = await dbContext.SaveChangesAsync();
				if (affectedRecordsCount == -1)
					throw new ArtiosCadExceptions("Errore di salvataggio", $"Salvataggio non riuscito per {bomProjectCode}");

				return true;
			}
		}

		/// <summary>
		/// Finds the project version matching the file's Rev and RevNum, creating it if missing,
		/// then chooses between multi-BOM and single BOM. A version that already references a
		/// multi-BOM stays multi. A new or single version becomes multi only when the file has
		/// several designs. A single-BOM version receiving several designs is rejected. Example: an
		/// existing single-BOM version with a 3-design file throws, while the same file for a new
		/// version builds a multi-BOM with 3 components.
		/// </summary>
		private static async Task _addOrUpdateBomProjectVersion(ErpDatabaseContainer dbContext, BomProject bomProject, List<Design> designs, List<Quality> qualities)
		{
			// All designs share Rev and RevNum after _checkSameVersion, so the first stands for
			// the whole file.
			Design design = designs.First();
			// The includes load the BOM details that _applyDesign updates in place, for the single
			// BOM and for every multi-BOM component.
			List<BomProjectVersion> versions = await dbContext.BomProjectVersions
				.Include(x => x.Bom.BomDetail)
				.Include(x => x.MultiBom.MultiBomComponents.Select(y => y.Bom.BomDetail))
				.Where(x => x.BomProjectId == bomProject.Id)
				.Where(x => x.Version == design.Rev && x.Revision == design.RevNum)
				.Where(x => !x.IsDeleted)
				.ToListAsync();

			// More than one live version with the same numbers cannot be mapped to a single
			// target.
			if (versions.Count > 1)
				throw new ArtiosCadExceptions("Versione ambigua", $"Il progetto {bomProject.Code} ha {versions.Count} versioni {design.Rev}.{design.RevNum}");

			BomProjectVersion bomProjectVersion = versions.FirstOrDefault();
			if (bomProjectVersion == null)
			{
				// A new version has neither BOM nor multi-BOM yet, so it goes on to one of the
				// build paths below.
				bomProjectVersion = new BomProjectVersion
				{
					BomProjectId = bomProject.Id,
					FatherBomProjectVersionId = await _getFatherBomProjectVersionId(dbContext, bomProject, design),
					Version = design.Rev,
					Revision = design.RevNum,
					ValidationStatus = 2
				};
				dbContext.BomProjectVersions.Add(bomProjectVersion);
			}

			// Taken whenever the version already references a multi-BOM, even for a one-design
			// file; then only the first component is updated and the others stay as they are.
			if (!bomProjectVersion.MultiBomId.IsNullOrZero())
			{
				// A missing or deleted multi-BOM is replaced by a new one rather than reused.
				if (bomProjectVersion.MultiBom == null || bomProjectVersion.MultiBom.IsDeleted)
					bomProjectVersion.MultiBom = await _buildMultiBom(dbContext, bomProject, design);

				await _addOrUpdateMultiBomComponents(dbContext, bomProject, bomProjectVersion.MultiBom, designs, qualities);
				return;
			}

			// A deleted BOM counts as absent and gets rebuilt.
			bool singleBomExists = bomProjectVersion.Bom != null && !bomProjectVersion.Bom.IsDeleted;

			if (designs.Count > 1)
			{
				if (singleBomExists)
					throw new ArtiosCadExceptions("Versione non compatibile", $"La versione {design.Rev}.{design.RevNum} del progetto {bomProject.Code} e' a distinta singola, ma il file contiene {designs.Count} disegni");

				bomProjectVersion.MultiBom = await _buildMultiBom(dbContext, bomProject, design);
				await _addOrUpdateMultiBomComponents(dbContext, bomProject, bomProjectVersion.MultiBom, designs, qualities);
				return;
			}

			// Single-design path: build a fresh BOM coded like the version, or apply the design to
			// the existing detail.
			if (!singleBomExists)
				bomProjectVersion.Bom = await _buildBom(dbContext, bomProject, design, qualities.First(), _buildVersionCode(bomProject, design));
			else
				_applyDesign(bomProjectVersion.Bom.BomDetail, design, qualities.First());
		}

		/// <summary>
		/// Picks the parent of a new version: the live version with the highest Version below the
		/// file's Rev. Ties go to the newest CreatedAt, then the highest Id. Example: with versions
		/// 1, 2, 2 and 4 and Rev 3, the later of the two version-2 rows wins. The int? projection
		/// makes no match return null instead of 0.
		/// </summary>
		private static async Task<int?> _getFatherBomProjectVersionId(ErpDatabaseContainer dbContext, BomProject bomProject, Design design)
		{
			return await dbContext.BomProjectVersions
				.Where(x => x.BomProjectId == bomProject.Id)
				.Where(x => x.Version < design.Rev)
				.Where(x => !x.IsDeleted)
				.OrderByDescending(x => x.Version)
				.ThenByDescending(x => x.CreatedAt)
				.ThenByDescending(x => x.Id)
				.Select(x => (int?)x.Id)
				.FirstOrDefaultAsync();
		}

		/// <summary>
		/// Builds an unsaved multi-BOM coded like the version; BomStatusId is the first live
		/// default status, or 0 when none exists.
		/// </summary>
		private static async Task<MultiBom> _buildMultiBom(ErpDatabaseContainer dbContext, BomProject bomProject, Design design)
		{
			return new MultiBom
			{
				Code = _buildVersionCode(bomProject, design),
				CustomerId = bomProject.CustomerId,
				UserId = ArtiosCadUserId,
				BomStatusId = await dbContext.BomStatus
					.Where(x => x.IsDefault && !x.IsDeleted)
					.Select(x => x.Id)
                    .FirstOrDefaultAsync(),
                Product = await _getPrototypeProduct(dbContext)
			};
		}

		/// <summary>
		/// Pairs designs by position with the live envelope components ordered by JobNumber,
		/// rebuilding or updating each, and appends new components for extra designs. Example:
		/// envelope components with jobs 1 and 2 as the only live components, plus a 3-design file,
		/// update the first two and add a third with JobNumber 3 and code suffix .03.
		/// </summary>
		private static async Task _addOrUpdateMultiBomComponents(ErpDatabaseContainer dbContext, BomProject bomProject, MultiBom multiBom, List<Design> designs, List<Quality> qualities)
		{
			List<MultiBomComponent> multiBomComponents = multiBom.MultiBomComponents
				.Where(x => !x.IsDeleted && x.Type == MultiBomComponentType.Envelope)
                .OrderBy(x => x.JobNumber).ToList();

			for (int i = 0; i < designs.Count; i++)
			{
				if (i < multiBomComponents.Count)
				{
					MultiBomComponent multiBomComponent = multiBomComponents[i];
					// A rebuilt component's code uses its position number i + 1.
					if (multiBomComponent.Bom == null || multiBomComponent.Bom.IsDeleted)
						multiBomComponent.Bom = await _buildBom(dbContext, bomProject, designs[i], qualities[i], _buildComponentBomCode(bomProject, designs[i], i + 1));
					else
						_applyDesign(multiBomComponent.Bom.BomDetail, designs[i], qualities[i]);
				}
				else
				{
					// The suffix counts all live components of any type, and it grows by one after
					// each append in this loop.
					Bom bom = await _buildBom(dbContext, bomProject, designs[i], qualities[i], _buildComponentBomCode(bomProject, designs[i], multiBom.MultiBomComponents.Count(x => !x.IsDeleted) + 1));
					multiBom.MultiBomComponents.Add(new MultiBomComponent
					{
						Ratio = 1,
						Type = MultiBomComponentType.Envelope,
						JobNumber = multiBom.MultiBomComponents.Select(x => x.JobNumber).DefaultIfEmpty(0).Max() + 1,
						ShouldProduce = true,
						Bom = bom
					});
				}
			}
		}

		/// <summary>
		/// Example: project code P100, Rev 2 and RevNum 3 give P100.23.
		/// </summary>
		private static string _buildVersionCode(BomProject bomProject, Design design)
		{
			return $"{bomProject.Code}.{design.Rev}{design.RevNum}";
		}

		/// <summary>
		/// The index is padded to two digits, so P100.23 with index 1 gives P100.23.01.
		/// </summary>
		private static string _buildComponentBomCode(BomProject bomProject, Design design, int index)
		{
			return $"{_buildVersionCode(bomProject, design)}.{index:00}";
		}

		/// <summary>
		/// Creates an unsaved BOM with its detail. Box sizes come from the project, with null read
		/// as 0, and each lookup of a default id yields 0 when no live default exists.
		/// </summary>
		private static async Task<Bom> _buildBom(ErpDatabaseContainer dbContext, BomProject bomProject, Design design, Quality quality, string code)
		{
			Bom bom = new Bom
			{
				Code = code,
				Type = 4,
				UserId = ArtiosCadUserId,
				CustomerId = bomProject.CustomerId,
				VersionDate = DateTime.Now,
				VersionNumber = 0,
				Priority = 0,
                Product = await _getPrototypeProduct(dbContext),
				BomDetail = new BomDetail
				{
					ProductCategoryId = bomProject.ProductCategoryId,
					BoxLength = bomProject.BoxLength ?? 0,
					BoxWidth = bomProject.BoxWidth ?? 0,
					BoxHeight = bomProject.BoxHeight ?? 0,
					ProductStatusId = await dbContext.ProductStatus
						.Where(x => x.IsDefault && !x.IsDeleted)
						.Select(x => x.Id)
                        .FirstOrDefaultAsync(),
					VatId = await dbContext.Vats
						.Where(x => x.IsDefault && !x.IsDeleted)
						.Select(x => x.Id)
						.FirstOrDefaultAsync(),
					ConaiId = await dbContext.ConaiCodifications
						.Where(x => x.IsDefault && !x.IsDeleted)
						.Select(x => x.Id)
						.FirstOrDefaultAsync(),
					BoxSizePrintingModeId = await dbContext.ComboBoxItems
                        .Where(x => x.Name == "Interne" && x.ComboBox.Description == "BoxSizePrintingModes")
                        .Select(x => x.Id)
                        .FirstOrDefaultAsync(),
					SheetAvailabilityId = ERP.Domain.Components.AppSettings.GetValue<int>($"Advanced.ComboBoxItemsIds.SheetAvailabilityTypes:Purchased")
                }
			};

			// Applies quality, sizes and areas; the detail's status is then set to the first live
			// default BOM status, for the fixed user.
			_applyDesign(bom.BomDetail, design, quality);
            bom.BomDetail.ChangeStatus(await dbContext.BomStatus
                        .Where(x => x.IsDefault && !x.IsDeleted)
                        .Select(x => x.Id)
                        .FirstOrDefaultAsync(), ArtiosCadUserId);

			return bom;
		}

		/// <summary>
		/// Writes a design's measures onto a BOM detail; it is used both for new BOMs and to
		/// refresh existing ones on reimport.
		/// </summary>
		private static void _applyDesign(BomDetail bomDetail, Design design, Quality quality)
		{
			bomDetail.RequestQualityId = quality.Id;
            // Falls back to the request quality when no production quality is set.
            bomDetail.ProductionQualityId = quality.ProductionQualityId ?? quality.Id;
			// Math.Round on a double uses banker's rounding, so 302.5 gives 302 and 303.5 gives
			// 304.
			bomDetail.BoxInternalLength = (int)Math.Round(design.Length);
			bomDetail.BoxInternalWidth = (int)Math.Round(design.Width);
			bomDetail.BoxInternalHeight = (int)Math.Round(design.Depth);

			// The blank area is divided by 1,000,000 and kept to four decimals. A 1200 by 800
			// blank gives 960000 / 1000000 = 0.96, which is set as both the sheet area and the
			// gross unit area.
			decimal m2Unit = Math.Round((decimal)(design.BlankLen * design.BlankHeight) / 1000000, 4);
			bomDetail.SheetLength = (int)Math.Round(design.BlankLen);
			bomDetail.SheetWidth = (int)Math.Round(design.BlankHeight);
			bomDetail.M2Sheet = m2Unit;
			bomDetail.GrossM2Unit = m2Unit;
			// Unit area comes from the design's Area rather than the blank, so 750000 gives 0.75.
			bomDetail.M2Unit = Math.Round((decimal)design.Area / 1000000, 4);
		}

		/// <summary>
		/// Returns the placeholder product and searches pending adds in the context before the
		/// database. That way several BOMs built in one import share one new product instead of
		/// each adding a copy.
		/// </summary>
		private static async Task<Product> _getPrototypeProduct(ErpDatabaseContainer dbContext)
		{
			Product product = dbContext.Products.Local.FirstOrDefault(x => x.Code == PrototypeProductCode) ?? await dbContext.Products
				.Where(x => x.Code == PrototypeProductCode)
				.FirstOrDefaultAsync();

			if (product != null) return product;

			// A new product takes its group and measure units from the first group whose material
			// type has the named item; without such a group the import fails.
			ProductGroup defaultProductGroup = await dbContext.ProductGroups
				.Where(x => x.Material.ProductTypeIdComboBoxItem.Name == "Prodotto Finito")
				.FirstOrDefaultAsync();
			if (defaultProductGroup == null)
				throw new ArtiosCadExceptions("Configurazione incompleta", "Nessun gruppo prodotto di tipo 'Prodotto Finito' per creare il prodotto SolmelioPrototype");

			product = new Product
			{
				ProductGroupId = defaultProductGroup.Id,
				Code = PrototypeProductCode,
				ExternalCode = PrototypeProductCode,
				Description1 = PrototypeProductCode,
				MainMeasureUnitId = defaultProductGroup.MainMeasureUnitId,
				AlternativeMeasureUnitId = defaultProductGroup.AlternativeMeasureUnitId,
				IsDeleted = true
			};
			// Only added to the context; it is saved with the rest of the import.
			dbContext.Products.Add(product);
			return product;
		}

		/// <summary>
		/// Requires every design to match the first in Name, Rev and RevNum, and reports each
		/// mismatch with its 1-based component number; an empty list makes First throw.
		/// </summary>
		private static void _checkSameVersion(List<Design> designs)
		{
			Design reference = designs.First();
			List<ArtiosCadException> exceptions = new List<ArtiosCadException>();
			for (int i = 1; i < designs.Count; i++)
			{
				if (designs[i].Name != reference.Name || designs[i].Rev != reference.Rev || designs[i].RevNum != reference.RevNum)
					exceptions.Add(new ArtiosCadException("Disegni incoerenti", $"Componente {i + 1}: {designs[i].Name} rev. {designs[i].Rev}.{designs[i].RevNum} non corrisponde a {reference.Name} rev. {reference.Rev}.{reference.RevNum}"));
			}
			if (exceptions.Any()) throw new ArtiosCadExceptions(exceptions);
		}

		/// <summary>
		/// Checks each design's measures and looks up its quality, collecting failures across all
		/// designs so one run reports everything.
		/// </summary>
		private static async Task<List<Quality>> _checkDesigns(ErpDatabaseContainer dbContext, List<Design> designs)
		{
			List<ArtiosCadException> exceptions = new List<ArtiosCadException>();
			List<Quality> qualities = new List<Quality>();
			for (int i = 0; i < designs.Count; i++)
			{
				// The component prefix appears only for multi-design files.
				string prefix = designs.Count > 1 ? $"Componente {i + 1}: " : string.Empty;
				try
				{
					_checkMeasures(designs[i]);
				}
				catch (ArtiosCadExceptions ex)
				{
					// Entries are copied with the prefix added and their titles kept.
					exceptions.AddRange(ex.Exceptions.Select(x => new ArtiosCadException(x.Title, prefix + x.SolmelioMessage)));
				}

				try
				{
					qualities.Add(await _getQuality(dbContext, designs[i].Board));
				}
				catch (ArtiosCadExceptions ex)
				{
					exceptions.AddRange(ex.Exceptions.Select(x => new ArtiosCadException(x.Title, prefix + x.SolmelioMessage)));
				}
			}
			// Because any failure throws here, a returned list always has exactly one quality per
			// design, in design order.
			if (exceptions.Any()) throw new ArtiosCadExceptions(exceptions);
			return qualities;
		}

		/// <summary>
		/// Rejects zero or negative length, width or depth, and lists every failing dimension
		/// together.
		/// </summary>
		private static void _checkMeasures(Design design)
		{
			List<ArtiosCadException> exceptions = new List<ArtiosCadException>();
			if (design.Length <= 0) exceptions.Add(new ArtiosCadException("Misura mancante", "La lunghezza (LENGTH) e' a zero"));
			if (design.Width <= 0) exceptions.Add(new ArtiosCadException("Misura mancante", "La larghezza (WIDTH) e' a zero"));
			if (design.Depth <= 0) exceptions.Add(new ArtiosCadException("Misura mancante", "L'altezza (DEPTH) e' a zero"));
			if (exceptions.Any()) throw new ArtiosCadExceptions(exceptions);
		}

		/// <summary>
		/// Deleted projects are ignored; when several live projects share the code, the first one
		/// returned is used.
		/// </summary>
		private static async Task<BomProject> _getBomProject(ErpDatabaseContainer dbContext, string code)
		{
			return await dbContext.BomProjects
				.Where(x => x.Code == code && !x.IsDeleted)
				.FirstOrDefaultAsync();
		}

		/// <summary>
		/// Maps the board description to a live quality by code; a missing board, an empty
		/// description or an unknown code fails.
		/// </summary>
		private static async Task<Quality> _getQuality(ErpDatabaseContainer dbContext, Board board)
		{
			if (board == null || string.IsNullOrEmpty(board.Desc))
				throw new ArtiosCadExceptions("Qualita' mancante", "Il file non contiene il cartone (BOARD/DESC)");

			Quality quality = await dbContext.Qualities
				.Where(x => x.Code == board.Desc && !x.IsDeleted)
				.FirstOrDefaultAsync();

			if (quality == null)
				throw new ArtiosCadExceptions("Qualita' mancante", $"La qualita' {board.Desc} non esiste in Jalvovik");

			return quality;
		}

		private static async Task<int> _getAdditionalFieldDefinitionId(ErpDatabaseContainer dbContext, string name)
		{
			// FirstOrDefaultAsync yields 0 when the table row is missing, which the cast and zero
			// check below catch.
			int bomProjectTableId = await dbContext.Tables
				.Where(x => x.EntityName == "BomProject" && !x.IsDeleted)
				.Select(x => x.Id)
				.FirstOrDefaultAsync();

			if (((int?)bomProjectTableId).IsNullOrZero())
				throw new ArtiosCadExceptions("Configurazione incompleta", "La tabella BomProject non e' censita in Tables");

			AdditionalFieldDefinition additionalFieldDefinition = await dbContext.AdditionalFieldDefinitions
				.Where(x => x.Name == name && x.TableId == bomProjectTableId && !x.IsDeleted)
				.FirstOrDefaultAsync();

			if (additionalFieldDefinition == null)
			{
				// Created through a separate context and saved at once so the new Id is available;
				// it stays committed even if the import fails later.
				using (ErpDatabaseContainer addDbContext = new ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
				{
					// Appended after the highest existing sequence; with no definitions the first
					// one gets 1.
					int sequence = await addDbContext.AdditionalFieldDefinitions
						.Where(x => x.TableId == bomProjectTableId && !x.IsDeleted)
						.Select(x => x.Sequence)
						.DefaultIfEmpty(0)
						.MaxAsync();

					additionalFieldDefinition = new AdditionalFieldDefinition
					{
						TableId = bomProjectTableId,
						Sequence = sequence + 1,
						Name = name,
						Description = name,
						FieldType = "nvarchar(500)",
						Group = "ArtiosCad"
					};
					addDbContext.AdditionalFieldDefinitions.Add(additionalFieldDefinition);
					await addDbContext.SaveChangesAsync();
				}
			}

			return additionalFieldDefinition.Id;
		}

		/// <summary>
		/// Keeps one live value per definition and project, either updating it or adding a new row,
		/// which is saved with the import.
		/// </summary>
		private static async Task _addOrUpdateAdditionalField(ErpDatabaseContainer dbContext, int bomProjectId, int additionalFieldDefinitionId, string value)
		{
			AdditionalField additionalField = await dbContext.AdditionalFields
				.Where(x => x.AdditionalFieldDefinitionId == additionalFieldDefinitionId)
				.Where(x => x.RecordId == bomProjectId)
				.Where(x => !x.IsDeleted)
				.FirstOrDefaultAsync();

			if (additionalField == null)
			{
				additionalField = new AdditionalField
				{
					AdditionalFieldDefinitionId = additionalFieldDefinitionId,
					RecordId = bomProjectId
				};
				dbContext.AdditionalFields.Add(additionalField);
			}

			additionalField.Value = value;
		}

		/// <summary>
		/// Finds the shared attachment type or creates it and commits it through its own context;
		/// its base path comes from the file that first creates it.
		/// </summary>
		private static async Task<int> _getAttachmentTypeId(ErpDatabaseContainer dbContext, string absolutePath, string relativePath)
		{
			AttachmentType attachmentType = await dbContext.AttachmentTypes
				.Where(x => x.Name == "ArtiosCad" && x.EntityName == "BomProject" && !x.IsDeleted)
				.FirstOrDefaultAsync();

			if (attachmentType == null)
			{
				using (ErpDatabaseContainer addDbContext = new ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
				{
					// Removes the relative part from the absolute path, so D:\cad\jobs\a.ard with
					// jobs\a.ard gives D:\cad\. String.Replace throws when relativePath is null or
					// empty.
					string absoluteBasePath = absolutePath.Replace(relativePath, string.Empty);
					attachmentType = new AttachmentType
					{
						EntityName = "BomProject",
						Name = "ArtiosCad",
						AbsoluteBasePath = absoluteBasePath
					};
					addDbContext.AttachmentTypes.Add(attachmentType);
					await addDbContext.SaveChangesAsync();
				}
			}

			return attachmentType.Id;
		}

		/// <summary>
		/// Keeps one attachment per project and type, refreshing name, extension, folder, date and
		/// size on each import.
		/// </summary>
		private static async Task _addOrUpdateAttachment(ErpDatabaseContainer dbContext, int bomProjectId, int attachmentTypeId, string absolutePath, string relativePath)
		{
			FileInfo fileInfo = new FileInfo(absolutePath);
			if (fileInfo != null)
			{
				Attachment attachment = await dbContext.Attachments
					.Where(x => x.AttachmentTypeId == attachmentTypeId)
					.Where(x => x.TableRecordId == bomProjectId)
					.Where(x => !x.IsDeleted)
					.FirstOrDefaultAsync();

				if (attachment == null)
				{
					// A new attachment takes its printable flag from its type's default.
					attachment = new Attachment
					{
						AttachmentTypeId = attachmentTypeId,
						TableRecordId = bomProjectId,
						IsPrintable = await dbContext.AttachmentTypes
							.Where(x => x.Id == attachmentTypeId)
							.Select(x => x.DefaultIsPrintable)
							.FirstOrDefaultAsync()
					};
					dbContext.Attachments.Add(attachment);
				}

				attachment.Name = fileInfo.Name;
				attachment.FileName = fileInfo.Name;
				attachment.Extension = fileInfo.Extension;
				// CreationDate is reset to the import time on every update.
				attachment.CreationDate = DateTime.Now;
				attachment.RelativeFolderPath = relativePath;
				try
				{
					// Length throws when the file does not exist, which leaves the size at 0.
					attachment.Size = fileInfo.Length;
				}
				catch
				{
					attachment.Size = 0;
				}
			}
		}
	}
}
