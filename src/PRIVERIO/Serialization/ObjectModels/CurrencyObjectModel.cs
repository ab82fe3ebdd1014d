/*
 * A currency as code, symbol and description with an isDefault flag; CustomerObjectModel.currency
 * refers to it.
 */
using ERP.Domain.Interfaces;
using System.ComponentModel;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class CurrencyObjectModel : IObjectModel
    {
        [DefaultValue((int)0)]
        public string _id { get; set; }
        public string code { get; set; }
        public string symbol { get; set; }
        public string description { get; set; }
        public bool isDefault { get; set; }
    }
}
