/*
 * Builds links from the current request. It starts from the current route values merged with the
 * non-empty query string values. Properties of an optional anonymous object then override entries,
 * or remove them when null, before the route URL is generated.
 */
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using System.ComponentModel;

namespace Quasar.Common.AspNetCore;

public static class UrlExtensions
{
    public static string Content(this IUrlHelper urlHelper, string contentPath, bool toAbsolute = false)
    {
        var result = urlHelper.Content(contentPath);
        var absoluteUrl = new Uri(new Uri(urlHelper.ActionContext.HttpContext.Request.GetEncodedUrl()), result).AbsoluteUri;
        return toAbsolute ? absoluteUrl : result;
    }

    public static IHtmlContent Current(this IUrlHelper helper, object? substitutes = null)
    {
        var route = CurrentRoute(helper);

        if (substitutes != null)
        {
            // For example, new { page = 2, sort = (string?)null } sets page to 2 and removes sort
            // from the link.
            foreach (PropertyDescriptor descriptor in TypeDescriptor.GetProperties(substitutes.GetType()))
            {
                SetParameter(route, descriptor.Name, descriptor.GetValue(substitutes));
            }
        }

        return new HtmlString(helper.RouteUrl(route));
    }

    public static IHtmlContent ExtendUrl(this IUrlHelper helper, RouteValueDictionary route
        , object? substitutes = null)
    {
        // The route is copied so substitutions never change the caller's dictionary.
        var newRoute = new RouteValueDictionary(route);
        if (substitutes != null)
        {
            foreach (PropertyDescriptor descriptor in TypeDescriptor.GetProperties(substitutes.GetType()))
            {
                SetParameter(newRoute, descriptor.Name, descriptor.GetValue(substitutes));
            }
        }

        return new HtmlString(helper.RouteUrl(newRoute));
    }

    public static RouteValueDictionary CurrentRoute(this IUrlHelper helper)
    {
        var route = new RouteValueDictionary(helper.ActionContext.RouteData.Values);

        foreach (var pair in helper.ActionContext.HttpContext.Request.Query)
        {
            // Empty query values are skipped, so they neither appear in the route nor override a
            // route value of the same name; for ?page=&sort=name, only sort is added.
            if (!string.IsNullOrEmpty(pair.Value))
            {
                route[pair.Key] = pair.Value;
            }
        }

        return route;
    }

    /// <summary>
    /// Returns the same dictionary so that calls can be chained.
    /// </summary>
    public static RouteValueDictionary SetParameter(this RouteValueDictionary route, string name, object? value)
    {
        if (value is null)
        {
            route.Remove(name);
        }
        else
        {
            route[name] = value;
        }

        return route;
    }
}
