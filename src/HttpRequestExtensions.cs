/*
 * Reads a named request value and converts it to the requested type. It looks in the form body
 * first, then the query string, then route values, then headers. The first source that contains
 * the name is the only one used, even if conversion from it fails.
 */
using Microsoft.AspNetCore.Http;

namespace Quasar.Common.AspNetCore;

public static class HttpRequestExtensions
{
    public static bool IsAjax(this HttpRequest request) => request.Headers.XRequestedWith == "XMLHttpRequest";

    public static T? GetParam<T>(this HttpRequest request, string name)
    {
        T? value = default;
        if (request.HasFormContentType && request.Form.ContainsKey(name))
        {
            GenericConverter.TryParse(request.Form[name]!, out value);
        }
        else if (request.Query.ContainsKey(name))
        {
            GenericConverter.TryParse(request.Query[name]!, out value);
        }
        else if (request.RouteValues != null && request.RouteValues.ContainsKey(name))
        {
            var obj = request.RouteValues[name];
            // A route value that already has type T is returned as is; a route value that is
            // neither T nor a string leaves the default.
            if (obj is T routeValue)
            {
                return routeValue;
            }

            if (obj is string str)
            {
                GenericConverter.TryParse(str, out value);
            }
        }
        else
        {
            if (request.Headers.TryGetValue(name, out var header))
            {
                // Only the first header value is converted, and a missing one is treated as an
                // empty string.
                GenericConverter.TryParse(header.FirstOrDefault() ?? "", out value);
            }
        }

        return value;
    }
}
