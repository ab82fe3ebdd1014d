/*
 * Holds one order line of the sheet-order XML as text. XmlSerializer writes each property as a
 * child element named after it, unless an attribute renames it. SendPurchaseOrder fills it from a
 * purchase order row and its BOM or product sheet detail.
 */
using System.Xml.Serialization;

namespace CyroNor.Renmevia.Output
{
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
        /// <summary>
        /// Hendido01 to Hendido10 are set by reflection from "Hendido" plus a two-digit index.
        /// Renaming them or changing their count changes which scores can be written.
        /// </summary>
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
        /// <summary>
        /// The XML element name is spelled differently from the property, and the file carries the
        /// element name.
        /// </summary>
        [XmlElement("Clen-Cut")]
        public string CleanCut { get; set; }
        [XmlElement("Rippa-Tape")]
        public string RippaTape { get; set; }
        public string Cota01 { get; set; }
        public string Cota02 { get; set; }
        public string Cota03 { get; set; }
        public string Cota04 { get; set; }
        public string Cota05 { get; set; }
        public string Cota06 { get; set; }
        public string Cota07 { get; set; }
        public string Cota08 { get; set; }
        public string Observacion { get; set; }
    }
}
