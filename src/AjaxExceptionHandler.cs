/*
 * Serves as an exception-handler endpoint that takes the error recorded by the exception handler
 * middleware, unwrapped to its base exception. For requests sent with X-Requested-With set to
 * XMLHttpRequest, it writes a 500 response whose JSON body holds the message, and adds the stack
 * trace only in the Development environment. Any other request gets the error rethrown.
 */
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;
using System.Diagnostics;
using System.Runtime.ExceptionServices;

namespace Quasar.Common.AspNetCore;

[DebuggerStepThrough]
public static class AjaxExceptionHandler
{
    public static async Task InvokeAsync(HttpContext context)
    {
        var ex = context.Features.Get<IExceptionHandlerFeature>()
            ?.Error?.GetBaseException();

        StringValues requestedWith = default;
        context?.Request?.Headers?.TryGetValue("X-Requested-With", out requestedWith);

        if (context != null && requestedWith == "XMLHttpRequest")
        {
            context.Response.StatusCode = 500;
            // With no recorded error, an AJAX request gets a 500 status and an empty body.
            if (ex == null) return;
            var environment = context.RequestServices?.GetService(typeof(IHostEnvironment)) as IHostEnvironment;
            var includeStackTrace = environment != null && environment.IsDevelopment();
            var data = new
            {
                message = ex.Message,
                stackTrace = includeStackTrace ? ex.StackTrace : null
            };

            context.Response.ContentType = "application/json";

            using var writer = new StringWriter();
            new JsonSerializer().Serialize(writer, data);
            await context.Response.WriteAsync(writer.ToString()).ConfigureAwait(false);
        }
        else
        {
            // ExceptionDispatchInfo rethrows with the original stack trace kept, rather than
            // starting a new one here.
            if (ex != null) ExceptionDispatchInfo.Capture(ex).Throw();
        }
    }
}
