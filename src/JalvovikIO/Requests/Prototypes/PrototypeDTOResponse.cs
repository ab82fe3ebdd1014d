/*
 * Holds a single uuid string, the only value this response carries.
 */
namespace CyroNor.JalvovikIO.Requests.Prototypes
{
    public class PrototypeDTOResponse
    {
        public string uuid { get; set; }
    }
}
