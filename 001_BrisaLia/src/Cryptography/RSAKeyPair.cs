/*
 * Holds a named private and/or public RSA provider, signs with the private one and verifies with
 * the public one, falling back to the private one when no public provider was given. Signing and
 * verifying both use the hash set up by Hasher. A process-wide Default pair can be stored through
 * SetDefaultKeyPair. Disposal frees both providers unless SupressDispose is set.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;

namespace BrisaLia.Cryptography
{
	public class RSAKeyPair : IDisposable
	{
		public RSAKeyPair(string name, RSACryptoServiceProvider privateRSA,
			RSACryptoServiceProvider publicRSA)
		{
			if(String.IsNullOrWhiteSpace(name))
				throw new ArgumentException("Value cannot be null or whitespace.", "name");
			
			this.Name = name;
			this.PrivateRSA = privateRSA;
			this.PublicRSA = publicRSA;
			
			// A pair needs only one provider, so callers use KeyTypes or the Assert methods before
			// an operation that needs a specific one.
			if (this.PrivateRSA == null && this.PublicRSA == null)
				throw new Exception(String.Format(
					"Private and/or Public key not passed or does not exist with name {0}", name));
		}

		public static RSAKeyPair Default { get; private set; }

		public RSAKeyType KeyTypes
		{
			get
			{
				// The flags combine: with both providers the result is Private | Public, and with
				// only a public one it is Public.
				return (this.PrivateRSA == null ? RSAKeyType.None : RSAKeyType.Private) |
				       (this.PublicRSA == null ? RSAKeyType.None : RSAKeyType.Public);
			}
		}

		public string Name { get; }

		public RSACryptoServiceProvider PrivateRSA { get; }
		public RSACryptoServiceProvider PublicOrPrivateRSA
		{
			get
			{
				Debug.Assert((this.PublicRSA ?? this.PrivateRSA) != null, "PublicRSA != null or PrivateRSA != null");
				// The public provider comes first; a private RSA provider also holds the public
				// key, so it can verify as well.
				var rsa = this.PublicRSA ?? this.PrivateRSA;
				Debug.Assert(rsa != null, "rsa != null");
				return rsa;
			}
		}
		public RSACryptoServiceProvider PublicRSA { get; }

		public bool SupressDispose { get; set; }

		public static RSAKeyPair SetDefaultKeyPair(RSAKeyPair keyPair)
		{
			if(keyPair == null) throw new ArgumentNullException("keyPair");
			Default = keyPair;
			return Default;
		}

		public void AssertPrivate()
		{
			if (this.PrivateRSA == null) throw new Exception("Private RSA provider is null");
		}

		public void AssertPrivateOrPublic()
		{
			if (this.PrivateRSA == null && this.PublicRSA == null) throw new Exception("Private and Public RSA provider is null!??");
		}

		public void AssertPublic()
		{
			if (this.PublicRSA == null) throw new Exception("Public RSA provider is null");
		}

		#region Sign Functions

		public byte[] Sign(FileInfo source)
		{
			if(source == null) throw new ArgumentNullException("source");
			// Refresh makes Exists reflect the file system now rather than state cached when the
			// FileInfo was made.
			source.Refresh();
			if(!source.Exists) throw new IOException(String.Format("File {0} does not exist!", source.FullName));

			// The whole file is read into memory; Sign(Stream) hashes from a stream instead.
			var fileBytes = File.ReadAllBytes(source.FullName);

			return this.Sign(fileBytes);
		}

		public byte[] Sign(byte[] content)
		{
			AssertPrivate();
			Debug.Assert(PrivateRSA != null, "PrivateRSA != null");
			return this.PrivateRSA.SignData(content, Hasher.Algorithm);
		}

		public byte[] Sign(Stream stream)
		{
			AssertPrivate();
			Debug.Assert(PrivateRSA != null, "PrivateRSA != null");
			return this.PrivateRSA.SignData(stream, Hasher.Algorithm);
		}

		#endregion Sign Functions

		#region Verify Functions

		public bool VerifyData(byte[] data, byte[] signature)
		{
			var rsa = this.PublicRSA ?? this.PrivateRSA;
			AssertPrivateOrPublic();
			Debug.Assert(rsa != null, "rsa != null");
			return rsa.VerifyData(data, Hasher.Algorithm, signature);
		}

		public bool VerifyHash(byte[] contentHash, byte[] signature)
		{
			var rsa = this.PublicRSA ?? this.PrivateRSA;
			AssertPrivateOrPublic();
			Debug.Assert(rsa != null, "rsa != null");
			// The caller must hash the data with the algorithm that Hasher.OID names, because
			// VerifyHash, unlike VerifyData, does not hash its input.
			return rsa.VerifyHash(contentHash, Hasher.OID, signature);
		}

		#endregion Verify Functions

		#region Disposal

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!disposing) return;
			// With SupressDispose set, the providers stay usable after this wrapper is disposed.
			if (SupressDispose) return;
			this.PrivateRSA?.Dispose();
			this.PublicRSA?.Dispose();
		}

		#endregion Disposal
	}
}
