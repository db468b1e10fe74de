/*
 * Builds and serializes a JWT from a comma-separated scope string: each entry becomes one claim,
 * the token is valid from now until validUntil, and any explicit issuer, audience or signing
 * credentials override those in JwtOptions.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using Microsoft.IdentityModel.Tokens;
using Obdenix.HUB.Common.Models;

namespace Obdenix.HUB.Common.Helpers;

public static class JwtHelper
{
    private static readonly JwtSecurityTokenHandler _jwtSecurityTokenHandler = new JwtSecurityTokenHandler();

    public static (string Token, DateTime Expiration) GenerateToken(string scopes, JwtOptions jwtOptions, DateTime? validUntil = null, SigningCredentials signingCredentials = null, string issuer = null, string audience = null)
    {
        var requestScopes = scopes?.Split(",");
        var scopeClaims = new List<Claim>();

        if (requestScopes != null)
        {
            foreach (var scope in requestScopes)
            {
                // An entry "type;value" yields a claim of that type, any other entry a "scope"
                // claim holding the whole entry; e.g. "role;admin,read" gives role=admin and
                // scope=read, a third ";" part is dropped, and entries are not trimmed.
                var requestScope = scope.Split(";");
                var type = requestScope.Length > 1 ? requestScope[0] : "scope";
                var value = requestScope.Length > 1 ? requestScope[1] : scope;
                scopeClaims.Add(new Claim(type, value));
            }
        }

        validUntil ??= DateTime.UtcNow.AddDays(jwtOptions.AccessTokenExpirationDays);

        var smartAuthorizationToken = new JwtSecurityToken(
            issuer: issuer ?? jwtOptions.Issuer,
            audience: audience ?? jwtOptions.Audience,
            claims: scopeClaims,
            notBefore: DateTime.UtcNow,
            expires: validUntil,
            signingCredentials: signingCredentials ?? jwtOptions.SigningCredentials
        );

        var token = _jwtSecurityTokenHandler.WriteToken(smartAuthorizationToken);

        return (token, validUntil.Value);
    }
}
