/*
 * Collects head, script and style fragments from views during a request so the layout can write
 * them once. Fragments are stored per resource type in HttpContext.Items as a set, so the same
 * text added by several partial views is output only a single time. AJAX responses have no layout
 * to collect into. There, template fragments are written inline where they are declared or dropped
 * when marked hidden, and string resources are ignored.
 */
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.AspNetCore.Mvc.Rendering;
using System.Globalization;
using System.Text.Encodings.Web;

namespace Quasar.Common.AspNetCore;

/// <summary>
/// Set of already rendered HTML fragments, each written once, one per line.
/// </summary>
public sealed class MultiLineHtmlString : IHtmlContent
{
    // De-duplicated, case-sensitive set of fragments.
    private readonly HashSet<string> contents = new();

    public void Add(string text)
    {
        contents.Add(text);
    }

    public void WriteTo(TextWriter writer, HtmlEncoder encoder)
    {
        ArgumentNullException.ThrowIfNull(writer);
        ArgumentNullException.ThrowIfNull(encoder);

        foreach (var t in contents)
        {
            // Blank fragments are skipped, and the text is written without passing through the
            // encoder because it is already rendered HTML.
            if (!t.IsBlank()) writer.WriteLine(t);
        }
    }

    public override string ToString() => string.Join("\n", contents);
}

public static class HtmlExtensions
{
    public static HtmlString AddResource(this IHtmlHelper htmlHelper, PageResourceType resourceType,
        Func<object, HelperResult> template, bool hideInAjaxRequests = false)
    {
        // A null template adds and writes nothing.
        if (htmlHelper.ViewContext.HttpContext.Request.IsAjax() && template != null)
        {
            if (hideInAjaxRequests) return HtmlString.Empty;
            htmlHelper.ViewContext.Writer.Write(template(new object()));
        }
        else if (template != null)
        {
            // The set is created on first use and stored, so later calls in the same request add
            // to it.
            if (htmlHelper.ViewContext.HttpContext.Items[resourceType] is not MultiLineHtmlString multiLine)
            {
                multiLine = new();
                htmlHelper.ViewContext.HttpContext.Items[resourceType] = multiLine;
            }

            using var writer = new StringWriter(CultureInfo.InvariantCulture);
            // The template is rendered to a string so that identical output from different views
            // collapses into one entry of the set.
            template(new object()).WriteTo(writer, HtmlEncoder.Default);
            multiLine.Add(writer.ToString());
        }

        // Returns empty content so the call can sit in a Razor expression without writing anything
        // where it appears.
        return HtmlString.Empty;
    }

    public static void AddResource(this HttpContext context, PageResourceType resourceType, string resource)
    {
        if (context.Request.IsAjax()) return;

        if (!resource.IsBlank())
        {
            if (context.Items[resourceType] is not MultiLineHtmlString multiLine)
            {
                multiLine = new();
                context.Items[resourceType] = multiLine;
            }

            multiLine.Add(resource);
        }
    }

    public static IHtmlContent RenderResources(this IHtmlHelper htmlHelper, PageResourceType resourceType)
    {
        // The stored set is the same object that is returned, so later AddResource calls for this
        // type add to it.
        if (htmlHelper.ViewContext.HttpContext.Items[resourceType] is not MultiLineHtmlString multiLine)
        {
            multiLine = new();
            htmlHelper.ViewContext.HttpContext.Items[resourceType] = multiLine;
        }

        return multiLine;
    }
}

/// <summary>
/// Keys of the per-request resource sets held in HttpContext.Items.
/// </summary>
public enum PageResourceType
{
    Head,
    Script,
    Style
}
