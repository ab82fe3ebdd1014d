/*
 * A bill-of-materials status as a code and description, referenced by BomObjectModel.bomStatus.
 */
using ERP.Domain.Interfaces;
using System.ComponentModel;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class BomStatusObjectModel : IObjectModel
    {
        [DefaultValue((int)0)]
        public string _id { get; set; }
        public string code { get; set; }
        public string description { get; set; }
    }
}
