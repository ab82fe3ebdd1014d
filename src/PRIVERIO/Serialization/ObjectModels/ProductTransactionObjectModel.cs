/*
 * Represents a product transaction header: its type, parties (supplier, customers, destination,
 * deposits, carrier, machine), document, payment, transport and invoice data, currency and state,
 * plus the list of rows. The constructor creates the row list, and each row can point back to its
 * header through productTransaction, so a fully linked instance forms a cycle.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ERP.Domain.Interfaces;

namespace CyroNor.PRIVERIO.Serialization.ObjectModels
{
    public class ProductTransactionObjectModel : IObjectModel
    {
        #region Constructors

        public ProductTransactionObjectModel()
        {
            // Starts empty so rows can be appended at once; a setter or deserializer can still
            // replace it with null.
            productTransactionRows = new List<ProductTransactionRowObjectModel>();
        }
        #endregion

        #region Properties
        [DefaultValue(0)]
        public int dynaassemblyid { get; set; }
        [DefaultValue(0)]
        public string _id { get; set; }
        /// <summary>
        /// This class does not clear trayAssemblyCode or trayAssemblySupplierName1 when
        /// isFromTrayAssembly is false; readers decide whether to use them.
        /// </summary>
        public bool isFromTrayAssembly { get; set; }
        public string trayAssemblyCode { get; set; }
        public string trayAssemblySupplierName1 { get; set; }

        public TransactionTypeObjectModel transactionType { get; set; }
        public SupplierObjectModel supplier { get; set; }
        public CustomerObjectModel customer { get; set; }
        public CustomerObjectModel invoiceCustomer { get; set; }
        public DestinationObjectModel destination { get; set; }
        public DepositObjectModel deposit { get; set; }
        public DepositObjectModel holderDeposit { get; set; }
        public MachineObjectModel machine { get; set; }//production order row machine

        public string documentNumber { get; set; }
        public DateTime documentDate { get; set; }
        public PaymentMethodObjectModel paymentMethod { get; set; }
        public DateTime? paymentDate { get; set; }
        public SalesAgentObjectModel salesAgent { get; set; }
        public SalesAgentObjectModel salesAgent2 { get; set; }
        public DeadlineObjectModel deadline { get; set; }
        public CarriageTypeObjectModel carriageType { get; set; }
        public TransportTypeObjectModel transportType { get; set; }
        /// <summary>
        /// Header discounts are nullable here, while SalesOrderRowObjectModel holds its discounts
        /// as plain decimals, so at this level they can be absent rather than 0.
        /// </summary>
        public decimal? discount1 { get; set; }
        public decimal? discount2 { get; set; }

        public string invoiceNumber { get; set; }
        public DateTime? invoiceDate { get; set; }
        public DateTime? issueDate { get; set; }
        public DateTime? transportDateTime { get; set; }

        public CurrencyObjectModel currency { get; set; }
        /// <summary>
        /// Nullable, so it can stay null even when currency is set.
        /// </summary>
        public decimal? exchangeRateValue { get; set; }
        public ComboBoxItemObjectModel state { get; set; }

        public List<ProductTransactionRowObjectModel> productTransactionRows { get; set; }
        public CarrierObjectModel carrier { get; set; }
        #endregion
    }
}
