/*
 * A Token extended with a non-null key name and with either a tenant GUID or a city. The public
 * factories hand a constructor lambda to the base Create, which supplies the byte data.
 */
using System;
using Newtonsoft.Json;

namespace BrisaLia.Models {
    public class ServerToken : Token {
        private ServerToken(Guid value, Guid tenant, string keyName)
            : base(value) {
            if (keyName == null) throw new ArgumentNullException("keyName");
            Tenant = tenant;
            KeyName = keyName;
        }

        /// <summary>
        /// Used by JSON and by TokenResponse. It is the only constructor that sets an expiration
        /// together with both Tenant and City.
        /// </summary>
        [JsonConstructor]
        protected ServerToken(Guid value, DateTime expiration, Guid tenant, string city, string keyName)
            : base(value, expiration) {
            if (keyName == null) throw new ArgumentNullException("keyName");
            Tenant = tenant;
            City = city;
            KeyName = keyName;
        }

        /// <summary>
        /// Tenant form: City stays null.
        /// </summary>
        private ServerToken(byte[] bytes, Guid tenant, string keyPairName)
            : base(bytes) {
            if (keyPairName == null) throw new ArgumentNullException("keyPairName");
            Tenant = tenant;
            KeyName = keyPairName;
        }

        /// <summary>
        /// City form: Tenant stays Guid.Empty.
        /// </summary>
        private ServerToken(byte[] bytes, string city, string keyName)
            : base(bytes) {
            if (keyName == null) throw new ArgumentNullException("keyName");
            City = city;
            KeyName = keyName;
        }

        [JsonProperty]
        public string City { get; }

        [JsonProperty]
        public string KeyName { get; }

        [JsonProperty]
        public Guid Tenant { get; }

        public static ServerToken CreateByTenant(Guid tenant, string keyPairName) {
            return Create(data => new ServerToken(data, tenant, keyPairName));
        }

        public static ServerToken CreateByCity(string cityName, string keyPairName) {
            return Create(data => new ServerToken(data, cityName, keyPairName));
        }
    }
}
