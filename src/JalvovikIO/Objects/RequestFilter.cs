/*
 * Holds one name/value pair, set through the constructor and stored exactly as passed.
 */
namespace CyroNor.JalvovikIO.Objects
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
