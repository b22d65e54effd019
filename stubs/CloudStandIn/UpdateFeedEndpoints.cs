// CloudStandIn: a plain stand-in for the cloud this client talks to. This file: the update feed. The folder given
// with --releases is served as static files under /updates (so the client's UpdateFeedUrl is
// http://127.0.0.1:<port>/updates): cloud/releases.json for the update check, the appcast tracks (win-self,
// win-shared, ...) for the download, and the release files they point to.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.FileProviders;

namespace CloudStandIn;

public static class UpdateFeedEndpoints
{
    public const string PATH = "/updates";

    public static void Map(WebApplication app, StandInOptions options)
    {
        if (string.IsNullOrWhiteSpace(options.ReleasesFolder))
            return;

        app.UseStaticFiles(new StaticFileOptions
        {
            FileProvider = new PhysicalFileProvider(Path.GetFullPath(options.ReleasesFolder)),
            RequestPath = new PathString(PATH),
            // The appcast tracks have no extension; everything in the folder is served as it is.
            ServeUnknownFileTypes = true,
            DefaultContentType = "application/octet-stream",
        });
    }
}
