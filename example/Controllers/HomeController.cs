/*
 * A demonstration controller that signs a user in with claims taken from request parameters and
 * then reports, as JSON, how the library's ClaimsPrincipal helpers read those claims back. SignIn
 * issues the auth cookie and redirects to Who, so Who sees the claims only on the following
 * request. Index serves a full or partial view depending on the AJAX header. Fail throws so the
 * exception handler can be exercised.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Mvc;
using Quasar.Common.AspNetCore;

namespace Example.Controllers;

public class HomeController : Controller
{
    // AJAX requests get the page without the layout, so its resources are written inline.
    public IActionResult Index() => Request.IsAjax() ? PartialView() : View();

    // /Home/SignIn?roles=Admin,Editor&permissions=orders.read&contexts=Shop:42&originalAccount=alice
    public async Task<IActionResult> SignIn()
    {
        // The name claim falls back to "user" when no name parameter is given.
        var claims = new List<Claim> { new(ClaimTypes.Name, Request.GetParam<string>("name") ?? "user") };
        // Splits a comma list and drops empty entries, so a missing parameter or "a,,b" adds no
        // blank claims; roles=Admin,Editor adds two role claims in that order.
        void AddEach(string type, string name) => claims.AddRange((Request.GetParam<string>(name) ?? "")
            .Split(',', StringSplitOptions.RemoveEmptyEntries).Select(value => new Claim(type, value)));
        AddEach(ClaimTypes.Role, "roles");
        AddEach(Claims.Permission, "permissions");
        AddEach(Claims.Context, "contexts");
        var originalAccount = Request.GetParam<string>("originalAccount");
        // The impersonation claims are added only for a non-blank account, and the flag is the
        // lowercase "true" that the tests show is the only value read as impersonating.
        if (!originalAccount.IsBlank())
        {
            claims.Add(new(Claims.IsImpersonating, "true"));
            claims.Add(new(Claims.OriginalAccount, originalAccount));
        }

        // Passing an authentication type marks the identity as authenticated; SignInAsync without
        // a scheme uses the cookie default set in Program.
        var identity = new ClaimsIdentity(claims, CookieAuthenticationDefaults.AuthenticationScheme);
        await HttpContext.SignInAsync(new ClaimsPrincipal(identity));
        return RedirectToAction(nameof(Who));
    }

    // /Home/Who?permission=orders.read&context=Shop&id=42
    public IActionResult Who()
    {
        var context = Request.GetParam<string>("context");
        var id = Request.GetParam<string>("id");
        // context and id may be null; when nothing matches, both parts come back null and the
        // formatted context becomes ":".
        var (contextName, contextId) = User.GetContext(context, id);
        return Json(new
        {
            role = User.GetRole(),
            roles = User.GetRoles(),
            isSuperAdmin = User.IsSuperAdmin(),
            hasPermission = User.HasPermission(Request.GetParam<string>("permission") ?? ""),
            permissions = User.GetPermissions(),
            isImpersonating = User.IsImpersonating(),
            originalUser = User.OriginalUser(),
            contexts = User.GetContexts(context, id).Select(x => $"{x.Context}:{x.Id}"),
            context = $"{contextName}:{contextId}"
        });
    }

    /// <summary>
    /// Throws on purpose so the tests can check the error response with and without the AJAX
    /// header.
    /// </summary>
    public IActionResult Fail() => throw new InvalidOperationException("Something failed");
}
