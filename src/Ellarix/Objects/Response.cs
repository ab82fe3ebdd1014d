/*
 * Maps the paged account listing returned for a Body query. tipo, total, offset and limit describe
 * the page, and items holds the accounts. code, details, hint and message are further strings read
 * from the same reply. Each item bundles the account record (cuenta), its branches, and the client
 * and provider sections. ImportCustomer reads cuenta and cliente from an item and returns early
 * when cliente is null.
 */
using System;
using System.Collections.Generic;

namespace CyroNor.Ellarix.Objects
{
    public class Response
    {
        public string tipo { get; set; }
        public int total { get; set; }
        public int offset { get; set; }
        public int limit { get; set; }
        public List<item> items { get; set; }
        public string code { get; set; }
        public string details { get; set; }
        public string hint { get; set; }
        public string message { get; set; }
    }

    public class item
    {
        /// <summary>
        /// ImportCustomer reads cuenta without a null check once cliente is present, so any item
        /// that reaches it needs cuenta set.
        /// </summary>
        public cuenta cuenta { get; set; }
        public List<sucursal> sucursales { get; set; }
        /// <summary>
        /// When this is null, ImportCustomer returns (0, "Missing customer infos") and writes
        /// nothing.
        /// </summary>
        public cliente cliente { get; set; }
        public proveedor proveedor { get; set; }
    }

    public class cuenta
    {
        public int ncta { get; set; }
        public int tdoc { get; set; }
        /// <summary>
        /// Import compares this to exactly "CUIT" before it sets the document type.
        /// </summary>
        public string nom_tdoc { get; set; }
        public string ndoc { get; set; }
        public string razon_soc { get; set; }
        public string nfantasia { get; set; }
        public string calle { get; set; }
        public string nro { get; set; }
        public string pidto { get; set; }
        public string ofi { get; set; }
        /// <summary>
        /// Import matches this against City.Code first. localidad is the fallback, matched against
        /// City.Name.
        /// </summary>
        public string cp { get; set; }
        public string pais { get; set; }
        public string ddn { get; set; }
        public string nom_pais { get; set; }
        public string localidad { get; set; }
        public string nom_prov { get; set; }
        public string cp_n { get; set; }
        /// <summary>
        /// Cut to 20 characters when copied to the customer's PhoneNumber.
        /// </summary>
        public string telefono { get; set; }
        public string email { get; set; }
        public string fax { get; set; }
        public int cd_fiscal { get; set; }
        /// <summary>
        /// Import searches this for EXPORTACION, INSCRIPTO and IMPORTACION, case-sensitively and in
        /// that order, to choose the payment method.
        /// </summary>
        public string nom_cdfiscal { get; set; }
        public int cd_ibrutos { get; set; }
        public string nom_ing_brutos { get; set; }
        public int cd_ganan { get; set; }
        public string nom_ganan { get; set; }
        public string nro_ing_brutos { get; set; }
        /// <summary>
        /// Not nullable, so a missing date deserializes as DateTime.MinValue.
        /// </summary>
        public System.DateTime fecha_alta { get; set; }
        public System.DateTime fecha_modif { get; set; }
    }

    public class sucursal
    {
        public int ncta { get; set; }
        public string razon_soc { get; set; }
        public int nsuc { get; set; }
        public string sucural { get; set; }
        public string direccion { get; set; }
        public string telef1 { get; set; }
        public string telef2 { get; set; }
        public string email { get; set; }
        public string cp { get; set; }
        public string localidad { get; set; }
        public string provincia { get; set; }
        public int? tpsuc { get; set; }
        public int? id_transporte { get; set; }
        public string transporte { get; set; }
        /// <summary>
        /// A string here, unlike the bool activo used in the article payload.
        /// </summary>
        public string activo { get; set; }
        public string obs_pedido { get; set; }
        public string obs_remito { get; set; }
    }

    public class cliente
    {
        public int ncta { get; set; }
        public string nom_cta { get; set; }
        /// <summary>
        /// Import converts this to a string and matches it against SalesAgent.Code. zona is matched
        /// the same way against TransportArea.Code.
        /// </summary>
        public int vendedor { get; set; }
        public string nom_vend { get; set; }
        public int zona { get; set; }
        public string nom_zona { get; set; }
        public decimal limite_credito { get; set; }
        public int tipo_lista { get; set; }
        public string nom_tipo_lista { get; set; }
        public int bonificacion { get; set; }
        public string nom_bonificacion { get; set; }
        public int? recargo { get; set; }
        public string nom_recargo { get; set; }
        public int cd_pago { get; set; }
        /// <summary>
        /// Import matches this text exactly against Deadline.Description.
        /// </summary>
        public string nom_cd_pago { get; set; }
        /// <summary>
        /// Only the exact value "Activo" makes the imported customer active.
        /// </summary>
        public string estado { get; set; }
        public string desc_motivo_baja { get; set; }
        public int categoria { get; set; }
        public string nom_cate { get; set; }
        public int suc_oper { get; set; }
        public string nom_suc { get; set; }
        public string c_abc { get; set; }
        public DateTime fecha_apertura { get; set; }
        public int icta_ctable { get; set; }
        public string nroctact { get; set; }
        public string nom_ctact { get; set; }
        public string cuenta_contable { get; set; }
    }

    /// <summary>
    /// ImportCustomer does not read this section.
    /// </summary>
    public class proveedor
    {
       public int ncta { get; set; }
       public string nom_cta { get; set; }
       public int categoria { get; set; }
       public string nom_cate { get; set; }
       public int suc_oper { get; set; }
       public string nom_suc { get; set; }
       public string c_abc { get; set; }
       public string concepto { get; set; }
       public DateTime fecha_apertura { get; set; }
       public int icta_ctable_prov { get; set; }
       public string nroctact { get; set; }
       public string nom_ctact { get; set; }
       public string estado { get; set; }
       public int concepto_imp { get; set; }
       public string concepto_pago { get; set; }
       public int cd_pago { get; set; }
       public string desc_cd_pago { get; set; }
       public int dias_vto { get; set; }
       public int plazo_valores { get; set; }
       public int icta_ctable_gto { get; set; }
       public string nom_cuenta_gto { get; set; }
    }
}
