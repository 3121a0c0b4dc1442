// Stand-in for Microsoft.IdentityModel's S2S JSON web tokens and its token exceptions: reads an
// HS256-signed JSON web token and checks its signature and lifetime.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json.Linq;

namespace Microsoft.IdentityModel.Tokens
{
    public class SecurityTokenValidationException : Exception
    {
        public SecurityTokenValidationException(string message) : base(message)
        {
        }
    }

    public class AudienceUriValidationFailedException : SecurityTokenValidationException
    {
        public AudienceUriValidationFailedException(string message) : base(message)
        {
        }
    }
}

namespace Microsoft.IdentityModel.S2S.Tokens
{
    public class JsonWebTokenClaim
    {
        public JsonWebTokenClaim(string claimType, string value)
        {
            ClaimType = claimType;
            Value = value;
        }

        public string ClaimType { get; }
        public string Value { get; }
    }

    public class JsonWebSecurityToken
    {
        public JsonWebSecurityToken(string issuer, string audience, DateTime validFrom, DateTime validTo, IEnumerable<JsonWebTokenClaim> claims)
        {
            Issuer = issuer;
            Audience = audience;
            ValidFrom = validFrom;
            ValidTo = validTo;
            Claims = claims.ToList();
        }

        public string Issuer { get; }
        public string Audience { get; }
        public DateTime ValidFrom { get; }
        public DateTime ValidTo { get; }
        public IEnumerable<JsonWebTokenClaim> Claims { get; }
    }

    public class JsonWebSecurityTokenHandler
    {
        private static byte[] FromBase64Url(string text)
        {
            text = text.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(text.PadRight(text.Length + (4 - text.Length % 4) % 4, '='));
        }

        /// <summary>Throws SecurityTokenValidationException for a malformed token, a signature
        /// that the key does not give, or a token outside its lifetime.</summary>
        public JsonWebSecurityToken ReadAndValidateToken(string token, byte[] signingKey)
        {
            var parts = token.Split('.');
            if (parts.Length != 3)
            {
                throw new SecurityTokenValidationException("The token is not a signed JSON web token.");
            }
            JObject header, payload;
            try
            {
                header = JObject.Parse(Encoding.UTF8.GetString(FromBase64Url(parts[0])));
                payload = JObject.Parse(Encoding.UTF8.GetString(FromBase64Url(parts[1])));
            }
            catch (Exception e)
            {
                throw new SecurityTokenValidationException("The token cannot be read: " + e.Message);
            }
            byte[] signature;
            using (var hmac = new HMACSHA256(signingKey))
            {
                signature = hmac.ComputeHash(Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]));
            }
            if ((string)header["alg"] != "HS256" || !signature.SequenceEqual(FromBase64Url(parts[2])))
            {
                throw new SecurityTokenValidationException("The token's signature is not valid.");
            }
            var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            var validFrom = epoch.AddSeconds((long?)payload["nbf"] ?? 0);
            var validTo = epoch.AddSeconds((long?)payload["exp"] ?? 0);
            // The check uses the exact times, with no tolerance for clock skew, unlike the real
            // handler, which by default allows a few minutes either way.
            if (DateTime.UtcNow < validFrom || DateTime.UtcNow > validTo)
            {
                throw new SecurityTokenValidationException("The token is outside its lifetime.");
            }
            var claims = payload.Properties().Select(p => new JsonWebTokenClaim(p.Name, p.Value.Type == JTokenType.String ? (string)p.Value : p.Value.ToString()));
            return new JsonWebSecurityToken((string)payload["iss"], (string)payload["aud"], validFrom, validTo, claims);
        }
    }
}
