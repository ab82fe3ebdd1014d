/*
 * Describes a customer for serialization: identity and tax fields, contact data, discounts,
 * printing and shipping flags, and references to city, payment method, carriage, transport,
 * currency, deadline, vat, transport area, sales agents and commercial models. The constructor
 * starts the destination and distance lists empty so callers can append without a null check.
 * invoiceCustomer points to another model of the same type, so customers can nest.
 */
using ERP.Domain.Interfaces;
using System.ComponentModel;
using System.Collections.Generic;
using ERP.Database;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class CustomerObjectModel : IObjectModel
    {
        /// <summary>
        /// Only the two lists are prepared; every other reference starts null and must be set
        /// before use.
        /// </summary>
        public CustomerObjectModel()
        {
            destinations = new List<DestinationObjectModel>();
            distances = new List<DistanceObjectModel>();
        }

        [DefaultValue((int)0)]
        public string _id { get; set; } 
        public string code { get; set; } 
        public string externalCode { get; set; } 
        public string name1 { get; set; } 
        public string name2 { get; set; } 
        public string name3 { get; set; } 
        public string cap { get; set; } 
        public string address { get; set; } 
        public string vatNumber { get; set; } 
        public string fiscalCode { get; set; } 
        public string phoneNumber { get; set; } 
        public string faxNumber { get; set; } 
        public string email { get; set; }
        /// <summary>
        /// Discounts and distance are nullable, so an unset value stays null instead of becoming 0;
        /// DestinationObjectModel.distance, by contrast, is non-nullable.
        /// </summary>
        public decimal? discount1 { get; set; }
        public decimal? discount2 { get; set; }
        public decimal? distance { get; set; }
        public bool isExonerated { get; set; }
        public bool shouldIgnoreOnStatistics { get; set; }
        public bool priceInDocuments { get; set; }
        public bool hasEnvironmentCost { get; set; }
        public bool shouldPrintConaiDetail { get; set; }
        public bool shouldPrintQualityOnQuotes { get; set; } 
        public bool mustShipSameProduct { get; set; }
        /// <summary>
        /// block, orderConfirmationRule and customerType are combo box items, so their meaning
        /// comes from the item, not from an enum in this class.
        /// </summary>
        public ComboBoxItemObjectModel block { get; set; }
        public ComboBoxItemObjectModel orderConfirmationRule { get; set; }
        public ComboBoxItemObjectModel customerType { get; set; }
        public CityObjectModel city { get; set; }
        public PaymentMethodObjectModel paymentMethod { get; set; }
        public CarriageTypeObjectModel carriageType { get; set; }
        public TransportTypeObjectModel transportType { get; set; }
        public CurrencyObjectModel currency { get; set; }
        public DeadlineObjectModel deadline { get; set; }
        /// <summary>
        /// A vat here goes through VatSolmelioIOParser.Store, which creates the rate when its code is
        /// unknown.
        /// </summary>
        public VatObjectModel vat { get; set; }
        public TransportAreaObjectModel transportArea { get; set; }
        public List<DestinationObjectModel> destinations { get; set; }
        public List<DistanceObjectModel> distances { get; set; }
        public SalesAgentObjectModel salesAgent { get; set; }
        public SalesAgentObjectModel salesAgent2 { get; set; }
        public CommercialObjectModel commercial { get; set; }
        /// <summary>
        /// Holds a second CustomerObjectModel of the same shape, which may itself carry its own
        /// invoiceCustomer.
        /// </summary>
        public CustomerObjectModel invoiceCustomer { get; set; }
    }
}
