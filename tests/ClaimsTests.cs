/*
 * Tests for the ClaimsPrincipal extensions, each building a principal from (type, value) pairs
 * through the User helper. Together they fix exact-case role and impersonation checks,
 * case-insensitive permission and context matching, the parsed forms of context claims, and
 * SuperAdmin getting the requested context echoed back.
 */
using System.Security.Claims;

namespace Quasar.Common.AspNetCore.Tests;

public class ClaimsTests
{
    /// <summary>
    /// Any non-empty authentication type makes the identity authenticated; "test" serves only that.
    /// </summary>
    private static ClaimsPrincipal User(params (string Type, string Value)[] claims) =>
        new(new ClaimsIdentity(claims.Select(x => new Claim(x.Type, x.Value)), "test"));

    [Fact]
    public void Roles_AreReadFromRoleClaims()
    {
        var user = User((ClaimTypes.Role, "Admin"), (ClaimTypes.Role, "Editor"));

        Assert.Equal("Admin", user.GetRole());
        Assert.Equal(["Admin", "Editor"], user.GetRoles());
        // Called as a static method because extension syntax would bind to ClaimsPrincipal's own
        // instance IsInRole.
        Assert.True(ClaimsPrincipalExtensions.IsInRole(user, "Editor"));
        Assert.False(user.IsSuperAdmin());
        Assert.True(User((ClaimTypes.Role, "SuperAdmin")).IsSuperAdmin());
        // With no role claims, GetRole gives an empty string rather than null.
        Assert.Equal("", User().GetRole());
    }

    [Fact]
    public void Permissions_MatchIgnoringCase_WhileRolesMatchExactly()
    {
        var user = User((Claims.Permission, "Orders.Read"), (ClaimTypes.Role, "Admin"));

        Assert.True(user.HasPermission("orders.read"));
        Assert.False(user.HasPermission("orders.write"));
        Assert.Equal(["Orders.Read"], user.GetPermissions());
        // Roles compare exactly: "admin" does not match "Admin", and "superadmin" is not
        // SuperAdmin.
        Assert.False(ClaimsPrincipalExtensions.IsInRole(user, "admin"));
        Assert.False(User((ClaimTypes.Role, "superadmin")).IsSuperAdmin());
    }

    [Fact]
    public void Impersonation_ReadsFlagAndOriginalAccount()
    {
        var user = User((Claims.IsImpersonating, "true"), (Claims.OriginalAccount, "alice"));

        Assert.True(user.IsImpersonating());
        Assert.Equal("alice", user.OriginalUser());
        // Only the lowercase "true" counts as impersonating.
        Assert.False(User((Claims.IsImpersonating, "True")).IsImpersonating());
        Assert.Equal("", User().OriginalUser());
    }

    [Fact]
    public void Contexts_ParseEveryForm_AndBlankRequestDoesNotFilter()
    {
        // "Shop:42" gives a context and id, a bare "42" gives an empty context, and "Shop::43" is
        // expected to read as ("Shop", "43").
        var user = User((Claims.Context, "Shop:42"), (Claims.Context, "42"), (Claims.Context, "Shop::43"));

        var all = new List<(string, string)> { ("Shop", "42"), ("", "42"), ("Shop", "43") };
        Assert.Equal(all, user.GetContexts());
        // A whitespace-only requested context behaves as no filter at all.
        Assert.Equal(all, user.GetContexts(" "));
    }

    [Fact]
    public void Contexts_RequestedContextFiltersIgnoringCase_AndSkipsClaimsWithoutContext()
    {
        var user = User((Claims.Context, "42"), (Claims.Context, "Store:1"), (Claims.Context, "Shop:7"));

        // The claim without a context and the one for "Store" are both left out when filtering by
        // "shop".
        Assert.Equal([("Shop", "7")], user.GetContexts("shop"));
        Assert.Equal(("Shop", "7"), user.GetContext("SHOP"));
        // When an id is given, the claim with that id is chosen instead of the first match.
        Assert.Equal(("Shop", "8"), User((Claims.Context, "Shop:7"), (Claims.Context, "Shop:8")).GetContext("Shop", "8"));
        // No match gives (null, null), not empty strings.
        Assert.Equal((null, null), user.GetContext("Office"));
    }

    [Fact]
    public void Contexts_SuperAdminGetsRequestedContextEchoed()
    {
        var admin = User((ClaimTypes.Role, "SuperAdmin"), (Claims.Context, "Shop:42"));

        // SuperAdmin gets back whatever context and id were asked for; with none asked, GetContext
        // gives ("", "").
        Assert.Equal([("Office", "9")], admin.GetContexts("Office", "9"));
        Assert.Equal(("", ""), admin.GetContext());
    }
}
