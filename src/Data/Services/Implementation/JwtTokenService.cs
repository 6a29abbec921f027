/*
 * Issues signed JWTs describing a user and records revoked tokens through the shared unit of work.
 * GenerateJwtToken turns a JwtToken description into claims, an expiry and an HMAC-SHA256
 * signature keyed by the given secret. AddBlockList stores the header and payload of an issued
 * token in the blacklist table, so other code can match later requests against it.
 */
using Data.Services.BaseServices;
using Data.Services.Contract;
using Data.Utility;
using Microsoft.IdentityModel.Tokens;
using Models.Dto;
using Models.VM;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;
using Data.Utility.Helpers;
using Models.DB;
using Models.DB.Users;

namespace Data.Services.Implementation
{
    public class JwtService : BaseService, IJwtService
    {
        public string GenerateJwtToken(JwtToken jwtToken)
        {
            var tokenHandler = new JwtSecurityTokenHandler();

            // The Claim constructor throws on a null value, so every string field used here must
            // be set. The two booleans become "True" or "False" tagged as boolean claims. The
            // random 15-character claim makes two tokens for the same user, issued in the same
            // second, still differ. The key is the ASCII bytes of JwtKey, and expiry is ExpiryDays
            // days from now in UTC.
            var tokenDesriptor = new SecurityTokenDescriptor
            {
                Subject = new ClaimsIdentity(new[]
                {
                    new Claim(ClaimTypes.NameIdentifier, jwtToken.UserId),
                    new Claim(ClaimTypes.Email, jwtToken.UserEmail),
                    new Claim(ClaimTypes.Name, jwtToken.UserName),
                    new Claim(ClaimTypes.Role, jwtToken.RoleName),
                    new Claim("urn:User-ParentId", jwtToken.ParentId),
                    new Claim("urn:OwnerId", jwtToken.OwnerId),
                    new Claim("urn:ParentRoleName", jwtToken.ParentRoleName),
                    new Claim("urn:Timezone", jwtToken.Timezone),
                    new Claim("urn:TenantId", jwtToken.TenantId.ToString()),
                    new Claim("urn:NotificationByEmail", jwtToken.NotificationByEmail.ToString(), ClaimValueTypes.Boolean),
                    new Claim("urn:NotificationByPhone", jwtToken.NotificationByPhone.ToString(), ClaimValueTypes.Boolean),
                    new Claim("urn:AlwaysUniqueId", GeneralHelper.GenerateRandomAlphanumericString(15))
                }),
                Expires = DateTime.UtcNow.AddDays(jwtToken.ExpiryDays),
                SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.ASCII.GetBytes(jwtToken.JwtKey)), SecurityAlgorithms.HmacSha256Signature),
                Issuer = jwtToken.Issuer,
                Audience = jwtToken.Audience,
            };
            // CreateToken signs the descriptor; WriteToken serialises it to the compact
            // header.payload.signature string.
            var token = tokenHandler.CreateToken(tokenDesriptor);
            return tokenHandler.WriteToken(token);


        }

        public async Task AddBlockList(string token)
        {
            // A compact JWT has three dot-separated parts, and only the first two are kept, so the
            // stored value leaves out the signature. A string with no dot makes tokenSplit[1]
            // throw.
            var tokenSplit = token.Split('.');
            var headerAndPayload = tokenSplit[0] + "." + tokenSplit[1];
            UnitOfWork.TokenBlacklist.Add(new Models.DB.TokenBlacklist()
            {
                BlacklistedAt = DateTime.UtcNow,
                Token=headerAndPayload
            });

            await UnitOfWork.SaveChangesAsync();
        }
    }
}
