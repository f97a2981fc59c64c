/*
 * Holds the claim type names that the claims extensions match against.
 */
namespace Quasar.Common.AspNetCore;

public static class Claims
{
    public static readonly string Permission = "permission";
    public static readonly string Context = "UserContext";
    public static readonly string IsImpersonating = "IsImpersonating";
    public static readonly string OriginalAccount = "OriginalAccount";
}
