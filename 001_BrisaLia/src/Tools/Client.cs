/*
 * HTTP client for the server API. Each call builds a URL from Config.Default.BaseServerUri plus
 * /api, sends it with HttpWebRequest, reads the whole body as text and passes it to
 * HandleResponse. HandleResponse first lets CheckError throw a ServerException if the body parses
 * as an error reply, and then deserializes it into the requested type. The public key thumbprint
 * from the constructor identifies the client in token URLs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using BrisaLia.Cryptography;
using BrisaLia.Models;
using log4net;
using Newtonsoft.Json;
using Belmeto.Diagnostics;

namespace BrisaLia.Tools {
    class Client {
        /// <summary>
        /// Computed in the static initializer. Config.Default throws if it is not yet set, which
        /// surfaces as a TypeInitializationException on the first use of Client.
        /// </summary>
        public static string ApiUrl = Config.Default.BaseServerUri + "/api";
        private static readonly ILog Log = LogManager.GetLogger("Client");

        public Client(RSAKeyPairFile keyPair) {
            KeyPair = keyPair;
            KeyPair.AssertPublic();
            Thumbprint = keyPair.Path.Public.Thumbprint;
            // A blank thumbprint is rejected because it would leave the /token/ path segment
            // empty.
            if (string.IsNullOrWhiteSpace(Thumbprint)) {
                throw new Exception("Public key thumbprint is not available!");
            }
        }

        public RSAKeyPair KeyPair { get; }
        public string Thumbprint { get; }

        public static void CheckError(string json) {
            if (json == null) throw new ArgumentNullException("json");

            Log.Debug("Check response for error: " + json);
            ErrorResponse errorResponse = null;
            // A body that is not an error object either fails to deserialize, which is ignored, or
            // leaves a message field null so IsError is false. A JSON null body gives a null
            // object, hence the ?. below.
            try {
                errorResponse = JsonConvert.DeserializeObject<ErrorResponse>(json);
            }
            catch (Exception) {
                // Ignore any deserialize exception, it seems this is not an ErrorResponse
            }
            errorResponse?.ThrowIfError();
        }

        public static T HandleResponse<T>(string json) {
            if (json == null) throw new ArgumentNullException("json");

            // Sits outside the try, so a ServerException reaches the caller unwrapped rather than
            // as "Response is not json".
            CheckError(json);
            Log.Debug("HandleResponse: " + json);
            try {
                T response = JsonConvert.DeserializeObject<T>(json);
                string s = JsonConvert.SerializeObject(response, Formatting.Indented);
                if (!Defaults.IsLogOnlyConsole) Log.Info("Query result: " + s);
                if (Defaults.Debug ||  Defaults.Verbose) {
                    using (new ColoredConsole(ConsoleColor.Green))
                        Console.WriteLine("Query Result: ");
                    using(new ColoredConsole(ConsoleColor.White))
                        Console.WriteLine(s);
                }
                return response;
            }
            catch (Exception ex) {
                Log.Error(ex.Message);
                throw new Exception("Response is not json", ex);
            }
        }

        public ServerToken AcquireServerTokenByCity(string city) {
            // The city is escaped, so "Sant Feliu" becomes Sant%20Feliu. The tenant string in the
            // next method is inserted as given.
            return AcquireServerToken(new Uri(ApiUrl + string.Format("/token/{0}?city={1}", Thumbprint, Uri.EscapeDataString(city))));
        }

        public ServerToken AcquireServerTokenByTenant(string tenantGuid) {
            return AcquireServerToken(new Uri(ApiUrl + string.Format("/token/{0}?tenant={1}", Thumbprint, tenantGuid)));
        }

        private ServerToken AcquireServerToken(Uri uri) {
            Log.Debug("AcquireServerToken...");
            TokenResponse response = Query<TokenResponse>(uri, null);
            Log.Debug(string.Format("Token acquired: {0:D}", response.Value));
            // TokenResponse derives from ServerToken, so the deserialized reply is returned
            // directly.
            return response;
        }

        private T Query<T>(Uri uri, string postData) {
            // A null postData means a GET with no body. Any other value, even an empty one, means
            // a POST with its UTF-8 bytes.
            byte[] postBytes = postData == null ? new byte[0] : Encoding.UTF8.GetBytes(postData);
            string method = postData == null ? "GET" : "POST";
            Log.Debug(string.Format("Query {0} {1} ...", method, uri));
            if (Defaults.Debug || Defaults.Verbose) {
                using (new ColoredConsole(ConsoleColor.White))
                    Console.Write(string.Format("{0} ", method));
                using (new ColoredConsole(ConsoleColor.Cyan))
                    Console.Write(string.Format("{0}", uri));
                using (new ColoredConsole(ConsoleColor.DarkGray))
                    Console.WriteLine("...");
            }
            try {
                HttpWebRequest request = (HttpWebRequest) WebRequest.Create(uri);
                request.Method = method;
                // With write buffering off, ContentLength has to be set before GetRequestStream.
                request.ContentLength = postBytes.Length;
                request.Timeout = Defaults.RequestTimeout;
                request.Credentials = CredentialCache.DefaultCredentials;
                request.AllowWriteStreamBuffering = false;
                if (postBytes.Length != 0) {
                    Log.Debug(string.Format("Write request {0}[{1}]", postData, postBytes.Length));
                    using (Stream requestStream = request.GetRequestStream()) {
                        requestStream.Write(postBytes, 0, postBytes.Length);
                    }
                }
                Log.Debug("Get response..");
                HttpWebResponse res = (HttpWebResponse) request.GetResponse();
                Stream s = res.GetResponseStream();
                if (s == null)
                    throw new Exception("Response has no stream!?");
                using (StreamReader sr = new StreamReader(s)) {
                    string json = sr.ReadToEnd();
                    return HandleResponse<T>(json);
                }
            }
            catch (Exception ex) {
                // Shows the error to the console user, then rethrows with the original stack.
                using(new ColoredConsole(ConsoleColor.White))
                    Console.Write("Query Error: ");
                using(new ColoredConsole(ConsoleColor.Magenta))
                    Console.WriteLine(string.Format("{0}", ex.Message));
                throw;
            }
        }
    }
}
