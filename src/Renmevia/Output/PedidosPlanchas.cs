/*
 * Root of the sheet-order XML: one header, then repeated LineaPedido elements.
 */
using System.Xml.Serialization;

namespace CyroNor.Renmevia.Output
{
    public class PedidosPlanchas
    {
        public CabeceraPedido CabeceraPedido { get; set; }

        [XmlElement("LineaPedido")]
        public LineaPedido[] LineaPedidos { get; set; }
    }
}
