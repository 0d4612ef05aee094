// Working stand-in for the crash-report server (http://reports.example:2099/report) and for
// HockeyApp's crash upload API, which can't be had here. It listens on http://127.0.0.1:2099
// unless --urls says otherwise and stores what it is sent under the folder given by --store
// (default: ./reports). Requests in proxy form, as sent through http_proxy, are taken as they come.
using System.IO.Compression;

namespace ReportServer;

public static class Program
{
    public static void Main(string[] args)
    {
        Create(args).Run();
    }

    public static WebApplication Create(string[] args)
    {
        WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
        if (builder.Configuration["urls"] == null)
        {
            builder.WebHost.UseUrls("http://127.0.0.1:2099");
        }
        string store = builder.Configuration["store"] ?? "reports";
        WebApplication app = builder.Build();

        // POST /report: the gunzipped "crashreport" field is stored as <uid>-<ticks>.log.
        app.MapPost("/report", async (HttpRequest request) =>
        {
            IFormCollection form = await request.ReadFormAsync();
            string uid = await new StreamReader(form.Files["uid"]!.OpenReadStream()).ReadToEndAsync();
            Directory.CreateDirectory(store);
            await using GZipStream report = new GZipStream(form.Files["crashreport"]!.OpenReadStream(), CompressionMode.Decompress);
            await using FileStream file = File.Create(Path.Combine(store, uid + "-" + DateTime.Now.Ticks + ".log"));
            await report.CopyToAsync(file);
            return "OK";
        });

        // POST /api/2/apps/{appId}/crashes/upload: the "log" field is stored as <appId>/<its file
        // name>. LoggerHockey strips the quotes from the multipart boundary; a quoted one is refused.
        app.MapPost("/api/2/apps/{appId}/crashes/upload", async (string appId, HttpRequest request) =>
        {
            if (request.ContentType!.Contains('"'))
            {
                return Results.BadRequest();
            }
            IFormFile log = (await request.ReadFormAsync()).Files["log"]!;
            string folder = Path.Combine(store, appId);
            Directory.CreateDirectory(folder);
            await using FileStream file = File.Create(Path.Combine(folder, Path.GetFileName(log.FileName)));
            await log.CopyToAsync(file);
            return Results.StatusCode(201);
        });
        return app;
    }
}
