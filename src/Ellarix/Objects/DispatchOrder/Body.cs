/*
 * Models the dispatch-order payload, which is sent under p_payload. The header covers branch,
 * account, document, depot, transport, payment and currency fields, and it carries a list of line
 * items and a delivery-branch record. Some number-like fields, such as ncta, pto_vta and nro_doc,
 * are strings, while others, such as trto and forma_envio, are ints. The JSON types therefore
 * differ across these fields.
 */
using System.Collections.Generic;

namespace CyroNor.Ellarix.Objects.DispatchOrder
{
    public class PPayload
    {
        public string cTipo { get; set; }
        public int trto { get; set; }
        public int suc_orig { get; set; }
        public int id_persona { get; set; }
        public string ncta { get; set; }
        /// <summary>
        /// The dates here are plain strings, so the caller chooses their format and no DateTime
        /// conversion happens.
        /// </summary>
        public string fecha { get; set; }
        public string pto_vta { get; set; }
        public string nro_doc { get; set; }
        public string deposito_origen { get; set; }
        public string deposito_destino { get; set; }
        public int forma_envio { get; set; }
        public int transporte { get; set; }
        public string flete_a_cargo { get; set; }
        public string referencia { get; set; }
        public string observaciones { get; set; }
        public string fecha_descarga { get; set; }
        public decimal valor_declarado { get; set; }
        /// <summary>
        /// This is nullable and can be left null, unlike the int header fields, which default to 0
        /// when unset.
        /// </summary>
        public int? cta_comitente { get; set; }
        public string cd_pago { get; set; }
        public string vendedor { get; set; }
        public string cd_bonificacion { get; set; }
        public string moneda_fac { get; set; }
        public decimal tcambio { get; set; }
        public List<Item> items { get; set; }
        public nsuc_entrega nsuc_entrega { get; set; }
    }

    /// <summary>
    /// Describes the delivery branch as strings only, including its nsuc code.
    /// </summary>
    public class nsuc_entrega
    { 
        public string nsuc { get; set; }
        public string nombre { get; set; }
        public string direccion { get; set; }
        public string pais { get; set; }
        public string cp { get; set; }
        public string telef1 { get; set; }
        public string email { get; set; }
    }

    /// <summary>
    /// One order line, with decimal quantity, bonus and unit price fields and a per-line currency.
    /// </summary>
    public class Item
    {
        public int rg { get; set; }
        public string cod_artic { get; set; }
        public string nom_art { get; set; }
        public string cod_um { get; set; }
        public string nom_um { get; set; }
        public decimal cantidad { get; set; }
        public string observaciones { get; set; }
        public decimal pbon_l { get; set; }
        public decimal precio_ut { get; set; }
        public string moneda_precio { get; set; }
        public int ajuste { get; set; }
    }

    /// <summary>
    /// Wraps the payload so it serializes as an object with a single p_payload property.
    /// </summary>
    public class Body
    {
        public PPayload p_payload { get; set; }
    }
}
