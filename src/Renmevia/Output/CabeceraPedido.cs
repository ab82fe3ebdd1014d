/*
 * Header of the sheet-order XML: customer name, plant and customer code.
 */
namespace CyroNor.Renmevia.Output
{
    public class CabeceraPedido
    {
        public string NombreCliente { get; set; }
        public string Planta { get; set; }
        public string CodigoCliente { get; set; }
    }
}
