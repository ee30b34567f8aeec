// Stand-in for the maker's web service: the HTTP host, its command line and its three routes.
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace WebApi
{
    public static class Program
    {
        private const string Usage = "usage: WebApi --port PORT --key APIKEY --data DIR";

        public static int Main(string[] args)
        {
            int port = 5080;
            string key = null;
            string dataDir = null;
            for (int i = 0; i < args.Length; i++)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                switch (args[i])
                {
                    case "--port":
                        if (!int.TryParse(value, out port) || port <= 0 || port > 65535) return Fail("bad --port");
                        i++;
                        break;
                    case "--key": key = value; i++; break;
                    case "--data": dataDir = value; i++; break;
                    case "-h":
                    case "--help": Console.WriteLine(Usage); return 0;
                    default: return Fail("unknown argument " + args[i]);
                }
            }
            if (string.IsNullOrEmpty(key)) return Fail("--key is required");
            if (string.IsNullOrEmpty(dataDir)) return Fail("--data is required");
            Directory.CreateDirectory(dataDir);

            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.UseUrls("http://127.0.0.1:" + port);
            var app = builder.Build();

            var registrations = new Registrations(Path.Combine(dataDir, "registrations.jsonl"));

            app.MapPost("/api/register", async (HttpContext ctx) =>
            {
                if (!string.Equals(ctx.Request.Headers["ApiKey"].ToString(), key, StringComparison.Ordinal))
                    return Results.Text("Invalid or missing ApiKey.", "text/plain", statusCode: 401);
                var result = registrations.Register(await ReadBody(ctx.Request));
                return result.Error == null
                    ? Results.Json(new { Registered = true, result.Email })
                    : Results.Text(result.Error, "text/plain", statusCode: 400);
            });

            app.MapPost("/api/reports/devicedetailsreport", async (HttpContext ctx) =>
            {
                string html = DetailsReport.ToHtml(await ReadBody(ctx.Request), out string error);
                return html == null
                    ? Results.Text(error, "text/plain", statusCode: 400)
                    : Results.Content(html, "text/html; charset=utf-8", Encoding.UTF8);
            });

            app.MapPost("/api/reports/devicedatareport", async (HttpContext ctx) =>
            {
                byte[] xlsx = DataReport.ToXlsx(await ReadBody(ctx.Request), out string fileName, out string error);
                return xlsx == null
                    ? Results.Text(error, "text/plain", statusCode: 400)
                    : Results.File(xlsx, DataReport.ContentType, fileName);
            });

            app.Start();
            Console.WriteLine("WebApi listening on http://127.0.0.1:" + port + " (data: " + Path.GetFullPath(dataDir) + ")");
            app.WaitForShutdown();
            return 0;
        }

        private static async Task<string> ReadBody(HttpRequest request)
        {
            using var reader = new StreamReader(request.Body, Encoding.UTF8, detectEncodingFromByteOrderMarks: true);
            return (await reader.ReadToEndAsync()).TrimStart('\uFEFF');
        }

        private static int Fail(string message)
        {
            Console.Error.WriteLine(message);
            Console.Error.WriteLine(Usage);
            return 2;
        }
    }
}
