/*
 * Reads roles, permissions, impersonation state and user contexts from a principal's claims, each
 * by scanning the claim list. Role and impersonation checks compare values exactly, while
 * permissions compare case-insensitively. Context lookup gives a super admin whatever context was
 * asked for; for anyone else it parses and filters the context claims.
 */
using System.Security.Claims;

namespace Quasar.Common.AspNetCore;

public static class ClaimsPrincipalExtensions
{
    public static bool IsSuperAdmin(this ClaimsPrincipal user)
    {
        return user.HasClaim(x =>
            x.Type == ClaimTypes.Role &&
            x.Value == "SuperAdmin");
    }

    public static bool IsImpersonating(this ClaimsPrincipal user)
    {
        return user.HasClaim(x => x.Type == Claims.IsImpersonating && x.Value == "true");
    }

    public static string OriginalUser(this ClaimsPrincipal user)
    {
        // Returns an empty string rather than null when no original account claim exists.
        return user.Claims.FirstOrDefault(x => x.Type == Claims.OriginalAccount)?.Value ?? "";
    }

    public static bool HasPermission(this ClaimsPrincipal user, string permission)
    {
        return user.Claims?.Any(x =>
            x.Type == Claims.Permission &&
            x.Value.Equals(permission, StringComparison.OrdinalIgnoreCase)) ?? false;
    }

    /// <summary>
    /// Only the first role claim is returned; use GetRoles for users with several roles.
    /// </summary>
    public static string GetRole(this ClaimsPrincipal user) =>
        user.Claims.FirstOrDefault(x => x.Type == ClaimTypes.Role)?.Value ?? "";

    public static IList<string> GetRoles(this ClaimsPrincipal user) =>
        user.Claims?.Where(x => x.Type == ClaimTypes.Role).Select(x => x.Value).ToList() ?? [];

    public static bool IsInRole(this ClaimsPrincipal user, string role) =>
        user.HasClaim(x => x.Type == ClaimTypes.Role && x.Value == role);

    public static IList<string> GetPermissions(this ClaimsPrincipal user)
    {
        return user.Claims
            .Where(x => x.Type == Claims.Permission)
            .Select(x => x.Value)
            .ToList();
    }

    public static IList<(string Context, string Id)> GetContexts(this ClaimsPrincipal user, string? context = null,
        string? id = null)
    {
        // A super admin gets exactly one entry that echoes the requested context and id, with null
        // turned into blank, and no context claims are read.
        if (user.IsSuperAdmin())
        {
            return [(context ?? "", id ?? "")];
        }

        var contexts = user.Claims
            .Where(x => x.Type == Claims.Context)
            .Select(x =>
            {
                // A claim value of "Shop:42" yields ("Shop", "42") and "42" alone yields (null,
                // "42"); empty parts are dropped, so "Shop::42" still yields ("Shop", "42").
                var s = x.Value.Split(':', StringSplitOptions.RemoveEmptyEntries);
                return (Context: s.Length == 1 ? null : s.First(), Id: s.Last());
            })
            .ToList();

        if (!context.IsBlank())
        {
            // Claims without a context part never match a requested context, and the comparison
            // ignores case under the current culture.
            contexts = contexts.Where(x => x.Context != null && x.Context.Equals(context, StringComparison.CurrentCultureIgnoreCase))
                .ToList();
        }

        if (!id.IsBlank())
        {
            contexts = contexts.Where(x => x.Id == id).ToList();
        }

        // Null contexts become empty strings in the returned list.
        return contexts.Select(x => (x.Context ?? "", x.Id)).ToList();
    }

    public static (string? Context, string? Id) GetContext(this ClaimsPrincipal user, string? context = null
        , string? id = null)
    {
        // With no matching context, the default tuple has both parts null.
        return user.GetContexts(context, id).FirstOrDefault();
    }
}
