/*
 * A country with internal code, name, ISO code, phone prefix and an optional delivery delay,
 * matching the one on CityObjectModel.
 */
using ERP.Domain.Interfaces;
using System.ComponentModel;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class CountryObjectModel : IObjectModel
    {
        [DefaultValue((int)0)]
        public string _id { get; set; }
        public string code { get; set; }
        public string name { get; set; }
        public string isoCode { get; set; }
        public string phonePrefix { get; set; }
        public decimal? deliveryDelay { get; set; }
    }
}
