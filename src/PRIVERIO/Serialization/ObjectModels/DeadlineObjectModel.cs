/*
 * A deadline with a description, an internal code and an external code, referenced from
 * CustomerObjectModel.deadline.
 */
using ERP.Domain.Interfaces;
using System.ComponentModel;
using ERP.Domain.Utilities.MathExtensions;
using ERP.Database;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class DeadlineObjectModel : IObjectModel
    {
        [DefaultValue((int)0)]
        public string _id { get; set; }
        public string description { get; set; }
        public string code { get; set; }
        public string externalCode { get; set; }
    }
}
