/*
 * Reads the dispatch-order reply, which holds a result, a message and the nrtoint number.
 */
namespace CyroNor.Ellarix.Objects.DispatchOrder
{
    public class Response
    {
        public string result { get; set; }
        public string message { get; set; }
        public int nrtoint { get; set; }
    }
}
