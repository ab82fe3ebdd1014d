/*
 * Describes one prototype row as plain settable properties: PrototypeDTO carries these in its rows
 * list, and each row holds its own list of PrototypeRowMachineDTO entries. No member validates or
 * computes anything, so every value is stored exactly as set. Apart from id and the machines list,
 * every field is a nullable value type or a string, so a row can leave any measure, quantity or
 * reference unset instead of zero.
 */
using System.Collections.Generic;
namespace CyroNor.JalvovikIO.Requests.Prototypes
{
    /// <summary>   
    /// Data Transfer Object per la riga di un prototipo tramite socket in JalvoVik.
    /// Il payload ricevuto deve rispecchiare questa struttura per evitare errori di validazione.
    /// </summary>
    public class PrototypeRowDTO
    {
        /// <summary>
        /// Being a plain int, id is 0 on any row where it is never set, and that cannot be told
        /// apart from an explicit zero.
        /// </summary>
        public int id { get; set; }
        public int? requestedQuality { get; set; }
        public int? productionQuality { get; set; }
        /// <summary>
        /// Kept separately from PrototypeDTO.fluteDefinitionId; nothing here keeps the row value
        /// and the prototype value in step.
        /// </summary>
        public int? fluteDefinitionId { get; set; }
        public int? outerlinerId { get; set; }
        public int? lastInnerlinerId { get; set; }
        public bool? isWaterproof { get; set; }

        /// <summary>
        /// Sizes use decimal? so fractional values are held exactly; no unit or range is enforced.
        /// </summary>
        public decimal? boxWidth { get; set; }
        public decimal? boxLength { get; set; }
        public decimal? boxHeight { get; set; }
        public decimal? boxInternalWidth { get; set; }
        public decimal? boxInternalLength { get; set; }
        public decimal? boxInternalHeight { get; set; }
        public decimal? sheetWidth { get; set; }
        public decimal? sheetLength { get; set; }
        public decimal? toolWidth { get; set; }
        public decimal? toolLength { get; set; }
        public decimal? pieceWidth { get; set; }
        public decimal? pieceLength { get; set; }
        public decimal? bagFoldedHeight { get; set; }

        public int? finishingId { get; set; }
        public bool? isGeneric { get; set; }
        public int? certificationId { get; set; }
        public int? declarationId { get; set; }
        public int? fefcoBoxId { get; set; }
        public int? productCategoryId { get; set; }
        public int? conaiId { get; set; }
        public decimal? conaiWeight { get; set; }
        public decimal? m2Conai { get; set; }

        public decimal? ect { get; set; }
        public decimal? flatCrush { get; set; }
        public int? bctStacksPerPallet { get; set; }
        /// <summary>
        /// Stored as given: nothing in this class derives calculatedBCT or bct from the other
        /// fields.
        /// </summary>
        public decimal? calculatedBCT { get; set; }
        public decimal? cobb { get; set; }
        public string qualityCode { get; set; }
        public decimal? recicledPercent { get; set; }

        public decimal? contentWeightKg { get; set; }
        public decimal? bctMultiplier { get; set; }
        public decimal? bct { get; set; }
        public bool? isCqNeeded { get; set; }

        public int? palletTypeId { get; set; }
        public decimal? palletOverallWidth { get; set; }
        public decimal? palletOverallLength { get; set; }
        public decimal? palletOverallHeight { get; set; }
        public int? quantityPerBundle { get; set; }
        public int? bundlesPerLayer { get; set; }
        public int? layersPerPallet { get; set; }
        /// <summary>
        /// Not checked against the bundle figures: 10 per bundle, 4 bundles per layer and 5 layers
        /// give 200, but any value is accepted here.
        /// </summary>
        public int? quantityPerPallet { get; set; }
        public int? palletSchema { get; set; }
        public int? wrappingTypeId { get; set; }
        public int? strappingTypeId { get; set; }

        public int? paintsNumber { get; set; }
        public decimal? paintCoverage { get; set; }
        public decimal? m2Paint { get; set; }
        public int? inksNumber { get; set; }
        public decimal? inkCoverage { get; set; }
        public decimal? m2Ink { get; set; }
        public decimal? cutterPurchaseCost { get; set; }
        public int? cutterBudgetQuantity { get; set; }
        public int? gluePoints { get; set; }
        public decimal? stereoPurchaseCost { get; set; }
        public int? stereoBudgetQuantity { get; set; }
        public decimal? productionCostPerUnit { get; set; }
        public int? printingMode { get; set; }
        public bool? isPalletWrapped { get; set; }
        public bool? isPalletStrapped { get; set; }

        /// <summary>
        /// Has no initializer, so machines stays null unless a list is assigned; code that iterates
        /// it must allow for null.
        /// </summary>
        public List<PrototypeRowMachineDTO> machines { get; set; }
    }
}
