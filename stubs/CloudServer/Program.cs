// Stand-in for the app's cloud backend (Azure Mobile Apps service, its custom APIs, and the tile
// and file hosts), as an ASP.NET Core minimal API on 127.0.0.1.
//
//   dotnet run --project stubs/CloudServer -- [--urls http://127.0.0.1:PORT/] [--data DIR] [--seed FILE]
//
// Default address http://127.0.0.1:5080/ (unless --urls or ASPNETCORE_URLS say otherwise), data
// folder ./cloud-data, seeded from seed.json beside the program when it has no tables yet.
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using CloudServer;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

var builder = WebApplication.CreateBuilder(args);
if (string.IsNullOrEmpty(builder.Configuration["urls"]))
{
    builder.WebHost.UseUrls("http://127.0.0.1:5080/");
}

builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);

var data = new CloudData(builder.Configuration["data"] ?? "cloud-data",
    builder.Configuration["seed"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json"));
var files = new FileHost(data);

var app = builder.Build();
var log = app.Logger;
log.LogInformation("Cloud data in {Folder}", data.Folder);

app.Use(async (context, next) =>
{
    await next();
    log.LogInformation("{Method} {Path} -> {Status}", context.Request.Method, context.Request.Path, context.Response.StatusCode);
});

// ---- tables ----

app.MapGet("/tables/{table}", (HttpContext context, string table) =>
{
    var caller = data.UserOfToken(context.Request.Headers["X-ZUMO-AUTH"]);
    if (caller == 0)
    {
        return Error(401, "Sign in first (X-ZUMO-AUTH).");
    }

    if (!data.HasTable(table))
    {
        return Error(404, "No table " + table + ".");
    }

    var includeDeleted = string.Equals(context.Request.Query["__includeDeleted"], "true", StringComparison.OrdinalIgnoreCase);
    // Only __includeDeleted is read here. OData options such as $filter, $orderby, $top and $skip
    // are ignored, unlike Azure Mobile Apps, which applies them to the query, so every visible row
    // comes back.
    return Json(200, data.List(table, caller, includeDeleted));
});

app.MapGet("/tables/{table}/{id}", (HttpContext context, string table, string id) =>
{
    var caller = data.UserOfToken(context.Request.Headers["X-ZUMO-AUTH"]);
    if (caller == 0)
    {
        return Error(401, "Sign in first (X-ZUMO-AUTH).");
    }

    if (!data.HasTable(table))
    {
        return Error(404, "No table " + table + ".");
    }

    var includeDeleted = string.Equals(context.Request.Query["__includeDeleted"], "true", StringComparison.OrdinalIgnoreCase);
    var row = data.Lookup(table, caller, id, includeDeleted);
    return row == null ? Error(404, "No such item.") : Json(200, row);
});

app.MapPost("/tables/{table}", async (HttpContext context, string table) =>
{
    return await WriteAsync(context, table, (caller, body) => data.Insert(table, caller, body));
});

app.MapMethods("/tables/{table}/{id}", new[] { "PATCH" }, async (HttpContext context, string table, string id) =>
{
    return await WriteAsync(context, table, (caller, body) => data.Update(table, caller, id, body, IfMatch(context)));
});

app.MapDelete("/tables/{table}/{id}", (HttpContext context, string table, string id) =>
{
    return Change(context, table, caller => data.Delete(table, caller, id, IfMatch(context)));
});

// Undelete: restores a soft-deleted row.
app.MapPost("/tables/{table}/{id}", (HttpContext context, string table, string id) =>
{
    return Change(context, table, caller => data.Undelete(table, caller, id, IfMatch(context)));
});

// ---- custom APIs ----

app.MapGet("/api/AuthAccountCreate", (HttpContext context) =>
{
    string email = context.Request.Query["email"], password = context.Request.Query["password"];
    if (!IsEmail(email))
    {
        return Error(400, "A valid email is needed.");
    }

    if (string.IsNullOrEmpty(password))
    {
        return Error(400, "A password is needed.");
    }

    var userId = data.CreateAccount(email, password);
    return userId == 0 ? Error(409, "An account with this email already exists.") : Json(200, JsonValue.Create(userId));
});

app.MapGet("/api/Auth", (HttpContext context) =>
{
    string email = context.Request.Query["email"], password = context.Request.Query["password"];
    int userId;
    string token;
    if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password) || !data.TrySignIn(email, password, out userId, out token))
    {
        return Error(401, "Wrong email or password.");
    }

    return Json(200, new JsonObject { ["Token"] = token, ["UserId"] = userId });
});

app.MapGet("/api/DownloadUrls", (HttpContext context) =>
{
    string mapTypeId = context.Request.Query["mapTypeId"];
    if (data.UserOfToken(context.Request.Headers["X-ZUMO-AUTH"]) == 0)
    {
        return Error(401, "Sign in first (X-ZUMO-AUTH).");
    }

    int id;
    if (!int.TryParse(mapTypeId, out id))
    {
        return Error(400, "mapTypeId must be a number.");
    }

    var mapType = data.FindMapType(id) ?? files.FindHeights(id);
    if (mapType == null)
    {
        return Error(404, "No map type " + id + ".");
    }

    var root = $"{context.Request.Scheme}://{context.Request.Host}{context.Request.PathBase}/";
    var maxProcessed = mapType["MaxProcessed"] is JsonValue v && v.TryGetValue(out int n) ? n : 0;
    return Json(200, new JsonObject
    {
        ["Files1"] = $"{root}files/{id}/",
        ["Files2"] = $"{root}backup/files/{id}/",
        ["Tiles1"] = $"{root}tiles/{id}/",
        ["Tiles2"] = $"{root}backup/tiles/{id}/",
        ["MaxProcessed"] = maxProcessed
    });
});

// ---- tile and file hosts ----

var blankPng = new Lazy<byte[]>(() => Png.Solid(256, 256, 255, 255, 255));

IResult Tile(int mapTypeId, string blob)
{
    if (data.FindMapType(mapTypeId) == null)
    {
        return Error(404, "No map type " + mapTypeId + ".");
    }

    var name = Path.GetFileName(blob ?? "");
    var extension = Path.GetExtension(name).ToLowerInvariant();
    if (Path.GetFileNameWithoutExtension(name).Length == 0)
    {
        return Error(404, "No tile named.");
    }

    switch (extension)
    {
        case ".vpng":
            // The app's tile blob: two UInt16 (tiles per row, tiles per column) then the PNG.
            var png = blankPng.Value;
            var vpng = new byte[4 + png.Length];
            vpng[0] = 1;
            vpng[2] = 1;
            Buffer.BlockCopy(png, 0, vpng, 4, png.Length);
            return Results.Bytes(vpng, "application/octet-stream");
        case ".png":
        case "":
            return Results.Bytes(blankPng.Value, "image/png");
        default:
            return Error(404, "Tiles are .vpng or .png.");
    }
}

app.MapGet("/tiles/{mapTypeId:int}/{**blob}", (int mapTypeId, string blob) => Tile(mapTypeId, blob));
app.MapGet("/backup/tiles/{mapTypeId:int}/{**blob}", (int mapTypeId, string blob) => Tile(mapTypeId, blob));

// Map, height and gazetteer files, made from the stored rows (FileHost.cs).
app.MapGet("/files/{mapTypeId:int}/{**blob}", (int mapTypeId, string blob) => files.Serve(mapTypeId, blob));
app.MapGet("/backup/files/{mapTypeId:int}/{**blob}", (int mapTypeId, string blob) => files.Serve(mapTypeId, blob));

app.Run();

// ---- helpers ----

// The checks every table write passes: a signed-in caller, a known table, not the catalogue.
IResult WriteRefusal(int caller, string table)
{
    if (caller == 0)
    {
        return Error(401, "Sign in first (X-ZUMO-AUTH).");
    }

    if (!data.HasTable(table))
    {
        return Error(404, "No table " + table + ".");
    }

    return data.IsCatalogue(table) ? Error(403, "Table " + table + " is read-only.") : null;
}

IResult Change(HttpContext context, string table, Func<int, TableResult> change)
{
    var caller = data.UserOfToken(context.Request.Headers["X-ZUMO-AUTH"]);
    return WriteRefusal(caller, table) ?? Reply(change(caller));
}

async Task<IResult> WriteAsync(HttpContext context, string table, Func<int, JsonObject, TableResult> write)
{
    var caller = data.UserOfToken(context.Request.Headers["X-ZUMO-AUTH"]);
    var refusal = WriteRefusal(caller, table);
    if (refusal != null)
    {
        return refusal;
    }

    JsonObject body;
    try
    {
        body = await JsonNode.ParseAsync(context.Request.Body) as JsonObject;
    }
    catch (System.Text.Json.JsonException)
    {
        body = null;
    }

    return body == null ? Error(400, "The body must be a JSON object.") : Reply(write(caller, body));
}

static IResult Reply(TableResult result)
{
    return result.Row != null ? Json(result.Status, result.Row) : Error(result.Status, result.Error);
}

static string IfMatch(HttpContext context)
{
    var value = context.Request.Headers["If-Match"].ToString();
    if (string.IsNullOrWhiteSpace(value) || value.Trim() == "*")
    {
        return null;
    }

    value = value.Trim();
    if (value.StartsWith("W/"))
    {
        value = value.Substring(2);
    }

    return value.Trim('"');
}

static bool IsEmail(string email)
{
    email = (email ?? "").Trim();
    var at = email.IndexOf('@');
    return email.Length <= 254 && at > 0 && at == email.LastIndexOf('@') && at < email.Length - 1
           && !email.Any(char.IsWhiteSpace);
}

static IResult Json(int status, JsonNode node)
{
    return Results.Content(node.ToJsonString(), "application/json", null, status);
}

static IResult Error(int status, string message)
{
    return Json(status, new JsonObject { ["error"] = message });
}
