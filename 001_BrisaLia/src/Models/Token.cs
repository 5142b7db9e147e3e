/*
 * Wraps a Guid as a token with an expiration time. Create fills 16 random bytes, lets a
 * caller-supplied factory build the subclass, and then sets a five-minute expiration. Parse
 * accepts only the hyphenated "D" Guid text. Tokens compare by Value alone, signatures cover only
 * the Guid bytes, and ToString renders either hex bytes or Guid text. Json.NET serializes only
 * Value and Expiration, and restores them through the two-argument constructor.
 */
using System;
using System.Diagnostics;
using System.Security.Cryptography;
using log4net;
using Newtonsoft.Json;
using BrisaLia.Cryptography;

namespace BrisaLia.Models
{
  [JsonObject(MemberSerialization.OptIn)]
  public class Token : IEquatable<Token>
  {
    #region Fields

    private static readonly ILog Log = LogManager.GetLogger("Token");

    #endregion

    #region Constructors

    public Token(Guid value)
    {
      // Guid.Empty is refused here, with ArgumentNullException.
      if (value == Guid.Empty)
        throw new ArgumentNullException("value");

      Value = value;
    }

    public Token(byte[] bytes)
    {
      if (bytes == null)
        throw new ArgumentNullException("bytes");

      if (bytes.Length == 0)
        throw new ArgumentException("Value cannot be an empty collection.", "bytes");

      // The checks run before new Guid so callers get these messages; the Guid constructor itself
      // needs exactly 16 bytes.
      if (bytes.Length != 16)
        throw new ArgumentException("Value collection length must be 16.", "bytes");

      Value = new Guid(bytes);
    }

    /// <summary>
    /// Json.NET calls this when deserializing, and it takes any Value and Expiration without
    /// checks.
    /// </summary>
    [JsonConstructor]
    public Token(Guid value, DateTime expiration) 
    {
      Value = value;
      Expiration = expiration;
    }

    #endregion

    #region Properties

    [JsonProperty]
    public DateTime Expiration { get; private set; }

    /// <summary>
    /// The comparison uses local DateTime.Now, matching how Create computes Expiration.
    /// </summary>
    public bool IsExpired { get { return DateTime.Now > Expiration; } }
    
    [JsonProperty]
    public Guid Value { get; private set; }

    #endregion

    #region Factory methods

    /// <summary>
    /// newInstance builds the token from the random bytes. Expiration is assigned afterwards
    /// through the private setter, so it replaces any value the factory set.
    /// </summary>
    public static TToken Create<TToken>(Func<byte[], TToken> newInstance) where TToken : Token
    {
      Log.Debug("Create new token");

      using (RNGCryptoServiceProvider random = new RNGCryptoServiceProvider())
      {
        byte[] bytes = new byte[16];
        random.GetBytes(bytes);

        var token = newInstance(bytes);
        Debug.Assert(token != null, "token != null");

        token.Expiration = DateTime.Now + TimeSpan.FromMinutes(5);
        // This removes the sub-second part. For example, if Ticks % TicksPerSecond is 3,456,789,
        // subtracting it drops 0.3456789 s and leaves whole seconds.
        token.Expiration = token.Expiration.AddTicks(-(token.Expiration.Ticks % TimeSpan.TicksPerSecond));

        return token;
      }

    }

    public static TToken Parse<TToken>(string value, Func<byte[], TToken> newInstance) where TToken : Token
    {
      if (String.IsNullOrWhiteSpace(value))
        throw new ArgumentException("Value cannot be null or whitespace.", "value");

      Guid guid;
      // guid.ToByteArray gives the byte order that the byte[] constructor reads back into the same
      // Guid.
      if (Guid.TryParseExact(value, "D", out guid))
      {
        return newInstance(guid.ToByteArray());
      }
      else
      {
        // Inputs under 100 characters are echoed in the message; longer ones get a generic
        // message.
        if (value.Length < 100)
        {
          throw new ArgumentException(String.Format("{0} is an unsupported token format!", value), "value");
        }
        else
        {
          throw new ArgumentException("Invalid token format!", "value");
        }
      }
    }

    #endregion

    #region IEquatable<Token> implementation

    public bool Equals(Token other)
    {
      if (other == null)
        return false;

      if (ReferenceEquals(this, other))
        return true;

      // Expiration is ignored, so tokens with the same Guid are equal.
      return Value.Equals(other.Value);
    }

    #endregion

    #region Object derivation

    public override bool Equals(object obj)
    {
      if (obj == null)
        return false;

      if (ReferenceEquals(this, obj))
        return true;

      // Unlike Equals(Token), this overload needs the exact same runtime type.
      if (obj.GetType() != GetType())
        return false;

      return Equals((Token) obj);
    }

    public override int GetHashCode()
    {
      return Value.GetHashCode();
    }

    #endregion

    #region Signing

    public byte[] Sign(RSAKeyPair keyPair)
    {
      Log.Debug("Sign token");

      if (keyPair == null)
        throw new ArgumentNullException("keyPair");

      // Only the 16 Guid bytes are signed, not Expiration.
      var signature = keyPair.Sign(Value.ToByteArray());

      Log.Debug(String.Format("Token {0:D} ({1}) signature is {2}", Value, Value.ToByteArray().ToHexString(), signature.ToHexString()));

      return signature;
    }

    #endregion

    #region Conversions

    public override string ToString() 
    { 
      return ToString("X"); 
    }

    public string ToString(string format) 
    {
      // "X" is the hex of ToByteArray, whose byte order differs from the "D" text in the first
      // three groups. Any other format throws.
      switch (format)
      {
        case "X":
          return Value.ToByteArray().ToHexString();
        case "G":
          return Value.ToString("D");
        default:
          throw new ArgumentOutOfRangeException("format");
      }
    }
    #endregion
  }
}
