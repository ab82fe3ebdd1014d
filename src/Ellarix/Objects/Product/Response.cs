/*
 * Reads the article reply; articulo is nullable, so an absent value stays null instead of 0.
 */
namespace CyroNor.Ellarix.Objects.Product
{
    public class Response
    {
        public string result { get; set; }
        public string message { get; set; }
        public int? articulo { get; set; }
        public string cod_artic { get; set; }
    }
}
