/*
 * Describes command options for a city and a tenant, a read-only value combining them, and a Guid.
 */
using System;

namespace BrisaLia.Tools.Commands
{
    interface ITenantOption
    {
        #region Public Properties

        string City { get; set; }

        string Tenant { get; set; }

        string TenantOrCity { get; }

        Guid TenantGuid_ { get; set; }

        #endregion
    }
}
