/*
 * Defines the query body for the account listing: a type name, optional filters, and paging by
 * offset and limit. The customer helper sets p_tipo to "clientes" and fills only razon_soc in the
 * filters. When no import code is given, it leaves the filters null.
 */
using System;
using System.Collections.Generic;

namespace CyroNor.Ellarix.Objects
{
    public class Body
    {
        public string p_tipo { get; set; }
        public p_filtros p_filtros { get; set; }
        public int p_offset { get; set; }
        /// <summary>
        /// The page size defaults to 200 unless the caller sets it.
        /// </summary>
        public int p_limit { get; set; } = 200;

    }

    public class p_filtros
    {
        /// <summary>
        /// These dates are not nullable, so an unset filter holds DateTime.MinValue rather than
        /// null.
        /// </summary>
        public System.DateTime fecha_alta_desde { get; set; }
        public System.DateTime fecha_alta_hasta { get; set; }
        public System.DateTime fecha_modif_desde { get; set; }
        public System.DateTime fecha_modif_hasta { get; set; }
        public string cp { get; set; }
        public string pais { get; set; }
        public int ncta { get; set; }
        public int ncta_desde { get; set; }
        public int ncta_hasta { get; set; }
        public List<int> ncta_in { get; set; }
        public string razon_soc { get; set; }
        public string ndoc { get; set; }
        public bool solo_con_cliente { get; set; }
        public bool solo_con_proveedor { get; set; }
        public string vendedor { get; set; }
        public string zona { get; set; }
        public string categoria_cli { get; set; }
        public string suc_oper_cli { get; set; }
        public string categoria_prov { get; set; }
        public string suc_oper_prov { get; set; }
    }
}
