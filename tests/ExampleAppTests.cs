/*
 * Integration tests that run the example app in memory through one WebApplicationFactory shared by
 * the class. They send GET requests, optionally marked as AJAX, and check the error JSON, where
 * resources land in the rendered HTML, generated links and content URLs. One test calls
 * AjaxExceptionHandler directly on a DefaultHttpContext.
 */
using System.Net;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Testing;
using Newtonsoft.Json.Linq;

namespace Quasar.Common.AspNetCore.Tests;

public class ExampleAppTests(WebApplicationFactory<Program> factory) : IClassFixture<WebApplicationFactory<Program>>
{
    /// <summary>
    /// Each call makes a new client; the X-Requested-With header marks the request as AJAX.
    /// </summary>
    private static async Task<HttpResponseMessage> Get(WebApplicationFactory<Program> app, string url, bool ajax = false)
    {
        var request = new HttpRequestMessage(HttpMethod.Get, url);
        if (ajax) request.Headers.Add("X-Requested-With", "XMLHttpRequest");
        return await app.CreateClient().SendAsync(request);
    }

    /// <summary>
    /// Split gives one more piece than there are matches, so "a&lt;x&gt;b&lt;x&gt;" split by
    /// "&lt;x&gt;" gives 3 pieces and a count of 2.
    /// </summary>
    private static int Count(string text, string part) => text.Split(part).Length - 1;

    [Fact]
    public async Task AjaxError_Gets500Json_WithStackTraceOnlyInDevelopment()
    {
        var response = await Get(factory, "/Home/Fail", ajax: true);
        Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        Assert.Equal("application/json", response.Content.Headers.ContentType?.MediaType);
        var json = JObject.Parse(await response.Content.ReadAsStringAsync());
        Assert.Equal("Something failed", (string?)json["message"]);
        // The factory runs in Development by default, where the stack trace is included.
        Assert.Contains("HomeController.Fail", (string?)json["stackTrace"]);

        // A separate factory in Production keeps the message but sends stackTrace as JSON null.
        var production = factory.WithWebHostBuilder(builder => builder.UseEnvironment("Production"));
        json = JObject.Parse(await (await Get(production, "/Home/Fail", ajax: true)).Content.ReadAsStringAsync());
        Assert.Equal("Something failed", (string?)json["message"]);
        Assert.Equal(JTokenType.Null, json["stackTrace"]!.Type);
    }

    [Fact]
    public async Task AjaxErrorHandler_WithoutError_GivesEmpty500_AndOtherRequestsRethrow()
    {
        // With no IExceptionHandlerFeature set, the handler gives a 500 with an empty body.
        var context = new DefaultHttpContext();
        context.Request.Headers.XRequestedWith = "XMLHttpRequest";
        context.Response.Body = new MemoryStream();
        await AjaxExceptionHandler.InvokeAsync(context);
        Assert.Equal(500, context.Response.StatusCode);
        Assert.Equal(0, context.Response.Body.Length);

        // Without the AJAX header the handler rethrows, and the AggregateException is expected to
        // be unwrapped to its inner exception.
        context = new DefaultHttpContext();
        context.Features.Set<IExceptionHandlerFeature>(new ExceptionHandlerFeature
        {
            Error = new AggregateException(new InvalidOperationException("inner"))
        });
        var thrown = await Assert.ThrowsAsync<InvalidOperationException>(() => AjaxExceptionHandler.InvokeAsync(context));
        Assert.Equal("inner", thrown.Message);
    }

    [Fact]
    public async Task Resources_AreWrittenOnceWhereTheLayoutRendersThem()
    {
        var html = await (await Get(factory, "/")).Content.ReadAsStringAsync();

        Assert.Equal(1, Count(html, "<script src=\"/js/site.js\"></script>"));
        // In the full page the script comes after the list, while the meta and stylesheet tags sit
        // inside the head.
        Assert.True(html.IndexOf("</ul>") < html.IndexOf("<script"));
        Assert.True(html.IndexOf("<meta name=\"description\"") < html.IndexOf("</head>"));
        Assert.True(html.IndexOf("<link rel=\"stylesheet\" href=\"/css/site.css\" />") < html.IndexOf("</head>"));
    }

    [Fact]
    public async Task Resources_InAjaxAreWrittenInline_HiddenDropped_StringsIgnored()
    {
        var html = await (await Get(factory, "/", ajax: true)).Content.ReadAsStringAsync();

        // In the partial view the script tags are written inline before the list, with exactly two
        // copies of site.js, and no link or meta tags are written.
        Assert.Equal(2, Count(html, "<script src=\"/js/site.js\"></script>"));
        Assert.True(html.IndexOf("<script") < html.IndexOf("<ul>"));
        Assert.DoesNotContain("<link", html);
        Assert.DoesNotContain("<meta", html);
    }

    [Fact]
    public async Task Links_KeepRouteAndNonEmptyQueryValues_AndApplySubstitutes()
    {
        // The empty q value is dropped from generated links, while the route id 7 and the other
        // query values carry over.
        var html = await (await Get(factory, "/Home/Index/7?sort=name&q=&page=1")).Content.ReadAsStringAsync();

        Assert.Contains("id=\"next\" href=\"/Home/Index/7?sort=name&page=2\"", html);
        // The unsorted link keeps page=1 but leaves out sort.
        Assert.Contains("id=\"unsorted\" href=\"/Home/Index/7?page=1\"", html);
        // The Who link carries context=Shop and none of the current page's id, sort or page
        // values.
        Assert.Contains("id=\"who\" href=\"/Home/Who?context=Shop\"", html);
        Assert.Contains("page: 1, id: 7", html);
    }

    [Fact]
    public async Task ContentUrl_IsAppRelative_OrAbsoluteForTheContentPath()
    {
        var html = await (await Get(factory, "/Home/Index/7?sort=name")).Content.ReadAsStringAsync();

        // The content URL is app-relative; the absolute form adds the request host, which the test
        // server reports as localhost.
        Assert.Contains("<li id=\"content\">/css/site.css</li>", html);
        Assert.Contains("<li id=\"absolute\">http://localhost/css/site.css</li>", html);
    }
}
