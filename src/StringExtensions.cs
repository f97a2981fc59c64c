/*
 * String helpers used across the library.
 */
using System.Diagnostics.CodeAnalysis;

namespace Quasar.Common.AspNetCore;

public static class StringExtensions
{
    /// <summary>
    /// True for null, empty or whitespace-only text, which would write nothing.
    /// </summary>
    public static bool IsBlank([NotNullWhen(false)] this string? value) => string.IsNullOrWhiteSpace(value);
}
