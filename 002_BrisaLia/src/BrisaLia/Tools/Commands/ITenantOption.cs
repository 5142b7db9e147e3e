/*
 * Tenant GUID or city choice that BaseConfig fills from config and validates.
 */
using System;

namespace BrisaLia.Tools.Commands
{
    internal interface ITenantOption
    {
        string City{ get; set; }

        string Tenant{ get; set; }

        Guid TenantGuid_ { get; set; }

        string TenantOrCity{ get; }
    }
}
