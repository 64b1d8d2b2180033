using System.Security.Claims;
using System.Text;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace LanvoVik.Services
{
    /// <summary>
    /// Issues the bearer tokens the API's JWT authentication accepts: HMAC-SHA256 over the UTF-8
    /// bytes of Jwt:Key, with Jwt:Issuer and Jwt:Audience, the same settings Program.cs validates
    /// against. The key must be at least 32 bytes for HS256.
    /// </summary>
    public class JwtTokenService
    {
        /// <summary>
        /// How long a token stays valid after it is issued.
        /// </summary>
        private static readonly TimeSpan Lifetime = TimeSpan.FromHours(8);

        private readonly IConfiguration _configuration;

        public JwtTokenService(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        /// <summary>
        /// Creates a token whose claims come back as ClaimTypes.Name = name and ClaimTypes.Role =
        /// role, and returns it with its expiry time (UTC).
        /// </summary>
        public (string Token, DateTime ExpiresAt) CreateToken(string name, string role)
        {
            var key = _configuration["Jwt:Key"]
                ?? throw new InvalidOperationException("Jwt:Key is not configured.");
            var expiresAt = DateTime.UtcNow.Add(Lifetime);

            var token = new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
            {
                Issuer = _configuration["Jwt:Issuer"],
                Audience = _configuration["Jwt:Audience"],
                Subject = new ClaimsIdentity(new[]
                {
                    new Claim(ClaimTypes.Name, name),
                    new Claim(ClaimTypes.Role, role)
                }),
                Expires = expiresAt,
                SigningCredentials = new SigningCredentials(
                    new SymmetricSecurityKey(Encoding.UTF8.GetBytes(key)), SecurityAlgorithms.HmacSha256)
            });

            return (token, expiresAt);
        }
    }
}
