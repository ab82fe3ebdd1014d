/*
 * Shapes the article request body. The article fields and its profile code/value pairs go in
 * p_payload, and the user, branch and mail-server ids sit beside it.
 */
using System.Collections.Generic;

namespace CyroNor.Ellarix.Objects.Product
{
    /// <summary>
    /// One profile assignment, pairing a profile code with a value code.
    /// </summary>
    public class Perfil
    {
        public string cod_perfil { get; set; }
        public string cod_valor { get; set; }
    }

    public class PPayload
    {
        public string cod_artic { get; set; }
        public string descripcion { get; set; }
        public bool activo { get; set; }
        public string tipo_art { get; set; }
        public string rubro { get; set; }
        public string subrubro { get; set; }
        public string grupo { get; set; }
        public string um_stock { get; set; }
        public string um_fact { get; set; }
        public string um_prod { get; set; }
        /// <summary>
        /// detalla_lotes is a string, whereas controla_existencia is a bool.
        /// </summary>
        public string detalla_lotes { get; set; }
        public bool controla_existencia { get; set; }
        public string grp_impuesto { get; set; }
        public string grp_imputa { get; set; }
        public string concepto_imp { get; set; }
        public string observaciones { get; set; }
        public List<Perfil> perfiles { get; set; }
    }

    public class Body
    {
        public PPayload p_payload { get; set; }
        public int p_user_id { get; set; }
        /// <summary>
        /// The branch defaults to 1 and the mail server to 10. p_user_id stays 0 unless it is set.
        /// </summary>
        public int p_suc { get; set; } = 1;
        public int p_mail_server_id { get; set; } = 10;

    }
}
