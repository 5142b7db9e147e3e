/*
 * Wraps a payload with a token and signs it. Setting Content recomputes Hash through Hasher,
 * rebuilds SignContent as the token GUID's 16 bytes followed by that hash, and clears Signature.
 * Sign must therefore run after the last Content change, and GetCommandTokenString throws until it
 * has.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using BrisaLia.Cryptography;
using BrisaLia.Models;
using log4net;
using Newtonsoft.Json;

namespace BrisaLia.Tools {
    class Command {
        private static readonly ILog Log = LogManager.GetLogger("Command");
        private byte[] _content;

        public Command(Token token, byte[] content) {
            if (token == null) throw new ArgumentNullException("token");
            if (content == null) throw new ArgumentNullException("content");
            if (content.Length == 0) throw new ArgumentException("Value cannot be an empty collection.", "content");

            // Token is assigned before Content because ContentChanged, run from the Content
            // setter, reads Token.Value.
            Token = token;
            Content = content;
        }

        public byte[] Content {
            get {
                return _content;
            }
            set {
                if (value == null) throw new ArgumentNullException("value");
                if (value.Length == 0) throw new ArgumentException("Value cannot be an empty collection.", "value");
                _content = value;
                ContentChanged();
            }
        }
        public byte[] Hash { get; private set; }
        public byte[] Signature { get; private set; }

        public byte[] SignContent { get; private set; }
        public Token Token { get; }

        public string GetCommandTokenString() {
            if (Signature == null)
                throw new ArgumentException("Command NOT Signed!");
            // Produces compact JSON with lowercase hex values under tok, hash and sig. tok uses
            // the same Guid.ToByteArray byte order as SignContent.
            return JsonConvert.SerializeObject(new
            {
                tok = Token.Value.ToByteArray().ToHexString(),
                hash =  Hash.ToHexString(),
                sig = Signature.ToHexString()
            }, Formatting.None); 
        }


        public void Sign(RSAKeyPair keyPair) {
            Log.Debug("Sign command");
            if (SignContent == null)
                throw new ArgumentNullException("SignContent");
            Signature = keyPair.Sign(SignContent);
        }

        private void ContentChanged() {
            Hash = Hasher.ComputeHash(_content);
            // For example, a 32-byte hash gives 48 bytes of SignContent.
            SignContent = Token.Value.ToByteArray().Concat(Hash).ToArray();
            Signature = null;
        }
    }
}
