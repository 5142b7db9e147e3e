/*
 * JSON reply shapes from the server. ErrorResponse counts as an error only when both Message and
 * MessageDetail are non-null. ThrowIfError turns such a reply into a ServerException whose inner
 * exception carries the detail. TokenResponse adds App to a ServerToken, and UploadResponse
 * requires a non-blank file name.
 */
using System;
using System.Reflection;
using System.Runtime.Remoting;
using Newtonsoft.Json;

namespace BrisaLia.Models {
    [JsonObject(MemberSerialization.OptIn)]
    public class ErrorResponse {
        public ErrorResponse() {
            // GetCallingAssembly names the assembly whose code invoked this constructor, so App
            // records the caller.
            App = Assembly.GetCallingAssembly().GetName().FullName;
        }

        public ErrorResponse(string message, string messageDetail) {
            Message = message;
            MessageDetail = messageDetail;
            App = Assembly.GetCallingAssembly().GetName().FullName;
        }
        [JsonProperty]
        public string App {
            get; set;
        }

        public bool IsError {
            get { return Message != null && MessageDetail != null; }
        }

        [JsonProperty]
        public string Message { get; set; }

        [JsonProperty]
        public string MessageDetail { get; set; }
        [JsonProperty]
        public bool Success { get; } = false;

        public void ThrowIfError() {
            if (IsError) {
                // The detail becomes the inner exception, so callers see Message first and
                // MessageDetail as the cause.
                throw new ServerException(Message, new ServerException(MessageDetail));
            }
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class TokenResponse : ServerToken {
        [JsonConstructor]
        public TokenResponse(Guid value, DateTime expiration, Guid tenant, string city, string keyName) 
            : base(value, expiration, tenant, city, keyName) { }

        public TokenResponse(ServerToken token)
            : this(token.Value, token.Expiration, token.Tenant, token.City, token.KeyName) {
            App = Assembly.GetCallingAssembly().GetName().FullName;
        }
        [JsonProperty]
		public string App { 
			get; set; 
		}
    }

    [JsonObject(MemberSerialization.OptIn)]
	public class UploadResponse {
		[JsonConstructor]
		public UploadResponse(bool success, string fileName) {
			if (string.IsNullOrWhiteSpace(fileName))
				throw new ArgumentException("Value cannot be null or whitespace.", "fileName");
            Success = success;
            FileName = fileName;
        }

        [JsonProperty]
		public string App {
			get;
			set;
		}

        [JsonProperty]
        public string FileName {
            get; set;
        }
        [JsonProperty]
        public bool Success {
            get; set;
        }
        [JsonProperty]
        public DateTime TimeStamp { get; } = DateTime.Now;
    }
}
