/*
 * A name and value pair that GetMany turns into a query parameter unless the value is empty.
 */
namespace CyroNor.PRIVERIO.Objects
{
    public class RequestFilter
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public RequestFilter(string name, string value)
        {
            Name = name;
            Value = value;
        }
    }
}
