/*
 * Shapes for dispatch order returns: a list of returns sent back, and a reply that says whether
 * anything is waiting to be returned.
 */
using System.Collections.Generic;

namespace CyroNor.Peltezo.Objects.DispatchOrderReturn
{
    public class Body
    {
        public List<Return> returns { get; set; }
    }

    /// <summary>
    /// Has no members, so only the reply's arrival is used.
    /// </summary>
    public class ConfirmResponse
    {
    }

    public class Response
    {
        public bool isThereSomethingToReturn { get; set; }
        /// <summary>
        /// Nullable, so a reply reporting nothing to return may leave it unset.
        /// </summary>
        public List<Return>? Returns { get; set; }
    }

    public class Return
    {
        public string? returnGUID { get; set; }
        public string? warehouseCode { get; set; }
        public string? jalvovikRemissionNote { get; set; }
        public string? dispatchOrderGuid { get; set; }
    }
}
