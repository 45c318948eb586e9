// Sign-in and data stand-in (LocalServices): register, login, refresh (/auth) and data (/api), as
// the Refit clients of BeltaBex call them. Users are kept in memory while the program runs (one demo
// user is seeded); login and refresh answer a signed JWT access token with an `exp` claim, a refresh
// token and the expiry; errors come back in the ErrorResponse shape {"errorMessages": [...]}; data
// is served only for a valid bearer token. Not a real authentication server.
using System.Collections.Concurrent;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using Microsoft.IdentityModel.Tokens;

namespace LocalServices;

public static class SignIn
{
    private record User(string UserName, string Email, string Password, string Organization);

    private record LoginRequest(string? UserName, string? Password);

    private record RegisterRequest(string? Email, string? UserName, string? Password, string? ConfirmPassword);

    private record RefreshRequest(string? RefreshToken);

    private const string Issuer = "LocalServices";
    private static readonly TimeSpan AccessTokenLifetime = TimeSpan.FromMinutes(15);

    // A new signing key each run: tokens from an earlier run are refused, as its users are gone.
    private static readonly SymmetricSecurityKey SigningKey = new(RandomNumberGenerator.GetBytes(32));
    private static readonly ConcurrentDictionary<string, User> Users = new(StringComparer.OrdinalIgnoreCase);
    private static readonly ConcurrentDictionary<string, string> RefreshTokens = new();

    public static void Map(WebApplication app)
    {
        Users["demo"] = new User("demo", "demo@cylarix.local", "demo1234", "CylaRix démo");

        app.MapPost("/auth/register", (RegisterRequest request) =>
        {
            if (string.IsNullOrWhiteSpace(request.UserName) || string.IsNullOrWhiteSpace(request.Email) ||
                string.IsNullOrEmpty(request.Password))
                return Error(400, "Nom d'utilisateur, e-mail et mot de passe sont requis.");
            if (request.Password != request.ConfirmPassword)
                return Error(400, "Les mots de passe ne correspondent pas.");
            if (!Users.TryAdd(request.UserName, new User(request.UserName, request.Email, request.Password, string.Empty)))
                return Error(409, "Ce nom d'utilisateur existe déjà.");
            return Results.Ok();
        });

        app.MapPost("/auth/login", (LoginRequest request) =>
            request.UserName is not null && Users.TryGetValue(request.UserName, out var user) && user.Password == request.Password
                ? Results.Ok(Authenticated(user))
                : Error(401, "Nom d'utilisateur ou mot de passe incorrect."));

        // A refresh token is good for one exchange.
        app.MapPost("/auth/refresh", (RefreshRequest request) =>
            request.RefreshToken is not null && RefreshTokens.TryRemove(request.RefreshToken, out var userName) &&
            Users.TryGetValue(userName, out var user)
                ? Results.Ok(Authenticated(user))
                : Error(400, "Jeton de rafraîchissement invalide."));

        app.MapGet("/api/data", (HttpRequest request) =>
        {
            var header = request.Headers.Authorization.ToString();
            if (!header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) return Error(401, "Jeton d'accès manquant.");
            try
            {
                var principal = new JwtSecurityTokenHandler().ValidateToken(header["Bearer ".Length..], new TokenValidationParameters
                {
                    ValidIssuer = Issuer, ValidAudience = Issuer, IssuerSigningKey = SigningKey, ClockSkew = TimeSpan.Zero
                }, out var token);
                var name = principal.FindFirst("name")?.Value;
                return Results.Ok(new { value = $"Bonjour {name}, votre jeton est valide jusqu'au {token.ValidTo:u}." });
            }
            catch (SecurityTokenException ex)
            {
                return Error(401, $"Jeton d'accès refusé : {ex.GetType().Name}.");
            }
        });
    }

    /// <summary>A new access token (JWT with jti, name, email, organization and exp) and refresh token.</summary>
    private static object Authenticated(User user)
    {
        var expires = DateTime.UtcNow.Add(AccessTokenLifetime);
        var claims = new List<Claim>
        {
            new("jti", Guid.NewGuid().ToString()), new("sub", user.UserName), new("name", user.UserName), new("email", user.Email)
        };
        if (!string.IsNullOrEmpty(user.Organization)) claims.Add(new Claim("organization", user.Organization));
        var jwt = new JwtSecurityToken(Issuer, Issuer, claims, DateTime.UtcNow, expires,
            new SigningCredentials(SigningKey, SecurityAlgorithms.HmacSha256));

        var refreshToken = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
        RefreshTokens[refreshToken] = user.UserName;
        return new
        {
            accessToken = new JwtSecurityTokenHandler().WriteToken(jwt),
            refreshToken,
            accessTokenExpirationTime = jwt.ValidTo
        };
    }

    private static IResult Error(int statusCode, string message) =>
        Results.Json(new { errorMessages = new[] { message } }, statusCode: statusCode);
}
