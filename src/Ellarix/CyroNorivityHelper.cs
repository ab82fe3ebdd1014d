/*
 * Returns true only for "DispatchOrder", "Product", "Customers" and "Suppliers". Any other name,
 * including null, gives false.
 */
namespace CyroNor.Ellarix
{
    public static class CyroNorivityHelper
    {
        public static bool CheckRequest(string requestName)
        {
            switch (requestName)
            {
                case "DispatchOrder":
                    return true;

                case "Product":
                    return true;

                case "Customers":
                    return true;

                case "Suppliers":
                    return true;
            }

            return false;
        }
    }
}
