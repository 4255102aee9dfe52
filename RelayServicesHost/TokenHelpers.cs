using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;

namespace RelayServicesHost
{
    /// <summary>
    /// Issues the API's JSON web tokens to callers that know the relay's licence key and the JWT
    /// secret; the token's first claim is the licence key.
    /// </summary>
    public class TokenHelpers
    {
        public const string Issuer = "RelayServicesHost";
        private readonly MySettings _mySettings;

        public TokenHelpers(IOptions<MySettings> mySettings)
        {
            _mySettings = mySettings.Value;
        }

        /// <summary>The signing key: the SHA-256 of the secret, so any secret gives a key of the length HMAC-SHA256 needs.</summary>
        public static SymmetricSecurityKey SigningKey(string secret) =>
            new SymmetricSecurityKey(SHA256.HashData(Encoding.UTF8.GetBytes(secret ?? string.Empty)));

        public AuthModel AuthenticateUser(AuthModel creds)
        {
            bool keyMatches = !string.IsNullOrEmpty(_mySettings.Key) && string.Equals(creds?.LanvoLixKey, _mySettings.Key, StringComparison.OrdinalIgnoreCase);
            bool secretMatches = !string.IsNullOrEmpty(_mySettings.Secret) && creds?.SecretKey == _mySettings.Secret;
            return keyMatches && secretMatches ? creds : null;
        }

        public string GenerateJsonWebToken(AuthModel user)
        {
            var token = new JwtSecurityToken(Issuer, Issuer,
                new[] { new Claim(JwtRegisteredClaimNames.Sub, user.LanvoLixKey) },
                expires: DateTime.UtcNow.AddHours(1),
                signingCredentials: new SigningCredentials(SigningKey(_mySettings.Secret), SecurityAlgorithms.HmacSha256));
            return new JwtSecurityTokenHandler().WriteToken(token);
        }
    }
}
