/*
 * Holds one packing-list row built from a pallet line; the caller assigns every value except
 * DataProduzione, which is derived from the load document.
 */
using ERP.Database;
using ERP.Domain.Utilities.String;
using System;


namespace CyroNor.MIREVIK
{
    public class MirevikItem
    {
        public string SSCC { get; set; }
        public string Commessa { get; set; }
        public DateTime DataProduzione { 
            get 
            {
                // Uses IssueDate when it has a value, otherwise DocumentDate, so LoadDocument must
                // be set before this is read.
                return LoadDocument.IssueDate.HasValue ? LoadDocument.IssueDate.Value : LoadDocument.DocumentDate;
            } 
        }
        public ProductTransaction LoadDocument { get; set; }
        public string CodArticolo { get; set; }
        public string DescArticolo { get; set; }
        public decimal Quantita { get; set; }
        public string NumeroDTT { get; internal set; }
    }
}
