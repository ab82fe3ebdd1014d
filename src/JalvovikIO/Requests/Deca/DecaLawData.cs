/*
 * Carries the transport details of one document as flat strings, nullable weights and a nullable
 * time. DecaLawDocument.ToJson reads it field by field into the nested "data" object, leaving out
 * blank strings and null values.
 */
using System;

namespace CyroNor.JalvovikIO.Requests.Deca
{
    public class DecaLawData
    {
        public string shipperName { get; set; }
        public string shipperVatNumber { get; set; }
        public string shipperAddress { get; set; }

        public string carrierName { get; set; }
        public string carrierVatNumber { get; set; }

        public string holderName { get; set; }
        public string holderCode { get; set; }
        public string holderVatNumber { get; set; }

        // Deposito
        public string depositDescription { get; set; }
        public string depositAddress { get; set; }
        public string depositCap { get; set; }
        public string depositCityName { get; set; }
        public string depositProvinceCode { get; set; }

        // Destino
        public string destinationName { get; set; }
        public string destinationAddress { get; set; }
        public string destinationLocation { get; set; }

        public string appearanceDescription { get; set; }

        /// <summary>
        /// Nullable so that an unknown weight is left out of the JSON rather than sent as 0. A set
        /// value is written unquoted in invariant culture, e.g. 12.50m becomes 12.50.
        /// </summary>
        public decimal? grossWeight { get; set; }
        public decimal? netWeight { get; set; }

        /// <summary>
        /// ToJson converts this to UTC. An Unspecified or Local value is treated as local time, so
        /// 10:00 on a UTC+1 machine is sent as 09:00Z.
        /// </summary>
        public DateTime? transportDateTime { get; set; }

        public string licensePlate { get; set; }
        public string trailerLicensePlate { get; set; }
    }
}
