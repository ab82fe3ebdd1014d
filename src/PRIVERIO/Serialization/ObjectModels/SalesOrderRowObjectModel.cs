/*
 * Represents a sales order row: product, quantity, shipping date, price, customer reference,
 * agents, payment and deadline terms, discounts, currency and vat, transport terms, measure unit
 * and a list of deliveries. The constructor creates the deliveries list, and order points back to
 * the header whose salesOrderRows may hold this row, which forms a cycle when both are set.
 */
using ERP.Domain.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class SalesOrderRowObjectModel : IObjectModel
    {
        #region Constructors

        public SalesOrderRowObjectModel()
        {
            deliveries = new List<DeliveryObjectModel>();
        }
        #endregion

        #region Properties

        [DefaultValue(0)]
        public string _id { get; set; }
        public ProductObjectModel product { get; set; }
        public int rowNumber { get; set; }
        public decimal quantity { get; set; }
        /// <summary>
        /// A plain DateTime, so an unset shipping date reads as DateTime.MinValue rather than null.
        /// </summary>
        public DateTime shippingDate { get; set; }
        public string customerReference { get; set; }
        public decimal price { get; set; }
        public int? customerReferenceRow { get; set; }
        public DateTime? customerReferenceDate { get; set; }
        public bool isClosed { get; set; }
        public CertificationObjectModel certification { get; set; }
        public DeclarationObjectModel declaration { get; set; }
        public SalesAgentObjectModel salesAgent { get; set; }
        public SalesAgentObjectModel salesAgent2 { get; set; }
        public PaymentMethodObjectModel paymentMethod { get; set; }
        public DeadlineObjectModel deadline { get; set; }

        /// <summary>
        /// Header-level and row-level discounts are separate plain decimals; this class does not
        /// combine them, and unset values read as 0.
        /// </summary>
        public decimal discount1 { get; set; }
        public decimal discount2 { get; set; }
        public decimal rowDiscount1 { get; set; }
        public decimal rowDiscount2 { get; set; }

        public CurrencyObjectModel currency { get; set; }
        /// <summary>
        /// Nullable, so it can be absent even when currency is set.
        /// </summary>
        public decimal? exchangeRateValue { get; set; }
        public VatObjectModel vat { get; set; }

        public CarriageTypeObjectModel carriageType { get; set; }
        public TransportTypeObjectModel transportType { get; set; }

        public ComboBoxItemObjectModel advanceInvoiceType { get; set; }

        public MeasureUnitObjectModel measureUnit { get; set; }

        public string cig { get; set; }
        public string cup { get; set; }

        public OrderObjectModel order { get; set; }
        public List<DeliveryObjectModel> deliveries { get; set; }

        #endregion
    }
}
