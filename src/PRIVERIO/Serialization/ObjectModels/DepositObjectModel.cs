/*
 * A deposit as code and description, carrying two identifiers: an int dynaassemblyid and the
 * string _id that each model here has.
 */
using ERP.Domain.Interfaces;
using System.ComponentModel;
using ERP.Domain.Utilities.MathExtensions;
using ERP.Database;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class DepositObjectModel : IObjectModel
    {
        [DefaultValue((int)0)]
        public int dynaassemblyid { get; set; }
        [DefaultValue((int)0)]
        public string _id { get; set; }
        public string code { get; set; }
        public string description { get; set; }
    }
}
