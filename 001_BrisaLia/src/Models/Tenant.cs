/*
 * A simple record of a tenant GUID plus two string fields, with a parser for untyped values.
 */
using System;
using log4net;

namespace BrisaLia.Models {
    public class Tenant {
        private static readonly ILog Log = LogManager.GetLogger("Tenant");

        public Tenant(Guid tenantGuid, string alanyNeve, string tenantKod) {
            TenantGuid = tenantGuid;
            AlanyNeve = alanyNeve;
            TenantKod = tenantKod;
        }

        public string AlanyNeve { get; set; }
        public Guid TenantGuid { get; set; }
        public string TenantKod { get; set; }

        /// <summary>
        /// Converts each value with ToString. Any null throws ArgumentNullException, and GUID text
        /// that Guid.Parse cannot read throws FormatException.
        /// </summary>
        public static Tenant Parse(object tenantGuid, object alanyNeve, object tenantKod) {
            if (tenantGuid == null) throw new ArgumentNullException("tenantGuid");
            if (alanyNeve == null) throw new ArgumentNullException("alanyNeve");
            if (tenantKod == null) throw new ArgumentNullException("tenantKod");

            return new Tenant(Guid.Parse(tenantGuid.ToString()), alanyNeve.ToString(), tenantKod.ToString());
        }
    }
}
