using System.Collections.Generic;
namespace CyroNor.JalvovikIO.Requests.Prototypes
{
    /// <summary>   
    /// Data Transfer Object per creare un nuovo prototipo tramite socket in JalvoVik.
    /// Il payload ricevuto deve rispecchiare questa struttura per evitare errori di validazione.
    /// </summary>
    public class PrototypeDTO
    {
        public string code { get; set; }
        public string description1 { get; set; }
        public int? customerId { get; set; }
        public int? destinationId { get; set; }
        public int? typeId { get; set; }
        public int? businessUnitId { get; set; }
        public int? fluteDefinitionId { get; set; }
        public int? orderQuantity { get; set; }
        public int? testQuantity { get; set; }
        public int? stateId { get; set; }
        public int? stateDestinationId { get; set; }
        public bool? isDeleted { get; set; }
        /// <summary>
        /// fatherId and fatherUuid are separate nullable fields, so a payload may carry either,
        /// both or neither.
        /// </summary>
        public int? fatherId { get; set; }
        public string fatherUuid { get; set; }
        /// <summary>
        /// Defaults to "draft" when the payload omits it; a null sent explicitly still overwrites
        /// the default during deserialisation.
        /// </summary>
        public string validationStatus { get; set; } = "draft";
        public string validationNote { get; set; }

        /// <summary>
        /// Null when absent from the payload, so readers must check before use.
        /// </summary>
        public Dictionary<string, string> settings { get; set; }
        public Dictionary<string, object> additionalFields { get; set; }

        /// <summary>
        /// Null, not empty, when the payload has no rows.
        /// </summary>
        public List<PrototypeRowDTO> rows { get; set; }
    }
}
