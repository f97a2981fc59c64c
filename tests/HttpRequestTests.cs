/*
 * Unit tests for GetParam and IsAjax on requests built by hand. The Request helper puts a "page"
 * value into any mix of form, query string, route values and headers, so the tests can show which
 * source wins and what unconvertible text gives.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;

namespace Quasar.Common.AspNetCore.Tests;

public class HttpRequestTests
{
    private static HttpRequest Request(string? form = null, string? query = null, object? route = null,
        string? header = null)
    {
        var request = new DefaultHttpContext().Request;
        if (form != null)
        {
            // The form content type makes the request report form content, so the form is read.
            request.ContentType = "application/x-www-form-urlencoded";
            request.Form = new FormCollection(new() { ["page"] = form });
        }
        if (query != null) request.QueryString = new QueryString("?page=" + query);
        if (route != null) request.RouteValues["page"] = route;
        if (header != null) request.Headers["page"] = header;
        return request;
    }

    [Fact]
    public void GetParam_TakesFormThenQueryThenRouteThenHeader()
    {
        Assert.Equal(1, Request("1", "2", "3", "4").GetParam<int>("page"));
        Assert.Equal(2, Request(null, "2", "3", "4").GetParam<int>("page"));
        Assert.Equal(3, Request(null, null, "3", "4").GetParam<int>("page"));
        Assert.Equal(4, Request(null, null, null, "4").GetParam<int>("page"));
        // With no source set, GetParam gives the default, 0.
        Assert.Equal(0, Request().GetParam<int>("page"));
    }

    [Fact]
    public void GetParam_BadTextGivesDefaultWithoutFallingThrough()
    {
        // Bad text in the first source found gives the default; later sources are not tried.
        Assert.Equal(0, Request("abc", "3").GetParam<int>("page"));
        Assert.Equal(0, Request(route: "x", header: "4").GetParam<int>("page"));
    }

    [Fact]
    public void GetParam_RouteValueOfTypeTIsReturnedAsIs_OtherTypesGiveDefault()
    {
        var id = Guid.NewGuid();
        // Route values are objects, so a Guid stored there comes back as it is.
        Assert.Equal(id, Request(route: id).GetParam<Guid>("page"));
        // A long route value asked for as int gives 0, and the header is not tried.
        Assert.Equal(0, Request(route: 5L, header: "4").GetParam<int>("page"));
    }

    [Fact]
    public void IsAjax_OnlyForXmlHttpRequestHeader()
    {
        var request = new DefaultHttpContext().Request;
        Assert.False(request.IsAjax());
        // Any value other than "XMLHttpRequest", such as "fetch", is not AJAX.
        request.Headers.XRequestedWith = new StringValues("fetch");
        Assert.False(request.IsAjax());
        request.Headers.XRequestedWith = "XMLHttpRequest";
        Assert.True(request.IsAjax());
    }
}
