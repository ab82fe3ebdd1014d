/*
 * A city with a name, an optional delivery delay and its province; CountryObjectModel carries the
 * same nullable delay.
 */
using ERP.Domain.Interfaces;
using System.ComponentModel;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class CityObjectModel : IObjectModel
    {
        [DefaultValue((int)0)]
        public string _id { get; set; }
        public string name { get; set; }
        public decimal? deliveryDelay { get; set; }
        public ProvinceObjectModel province { get; set; }
    }
}
