/*
 * An empty class with only a parameterless constructor; it holds no state and no behavior.
 */
namespace CyroNor.PRIVERIO.Requests
{
    public class BaseHelper
    {
        public BaseHelper() {}
    }
}
