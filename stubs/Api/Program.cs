// Replaces the app's web API, as ApiParser and RestClient call it: lists modified or deleted since
// a date (paged), single items with their shapes, resource and picture lists, images as base64
// text, profiles, Basic sign-in handing out tokens, and token-guarded new fishing spots and pictures.
// Start: dotnet run --project stubs/Api -- --urls http://127.0.0.1:5080 [--seed FILE]
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace IxvaZo.Api
{
    public static class Program
    {
        private const int DefaultPageSize = 200;
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { PropertyNamingPolicy = null };

        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        /// <summary>The service, not yet started; its address comes from --urls.</summary>
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            var store = Store.Load(builder.Configuration["seed"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json"));
            var app = builder.Build();

            // The app asks for "//token/basic": collapse repeated slashes before routing.
            app.Use((context, next) =>
            {
                var path = context.Request.Path.Value;
                if (path != null && path.Contains("//"))
                    context.Request.Path = new PathString(Regex.Replace(path, "/{2,}", "/"));
                return next(context);
            });
            app.UseRouting();

            app.MapGet("/{type}/modifiedsince", (string type, long? ticks, int? pagesize, int? page) =>
            {
                lock (store)
                {
                    if (!store.Items.TryGetValue(type, out var items)) return Results.NotFound();
                    var found = items.Where(i => Store.Date(i["Modified"]).Ticks > (ticks ?? 0))
                        .OrderBy(i => Store.Date(i["Modified"])).ThenBy(i => Store.Text(i, "Id"), StringComparer.Ordinal)
                        .Select(i => Listed(type, i));
                    return Paged(found, pagesize, page);
                }
            });

            app.MapGet("/{type}/deletedsince", (string type, long? ticks, int? pagesize, int? page) =>
            {
                lock (store)
                {
                    if (!store.Deleted.TryGetValue(type, out var deleted)) return Results.NotFound();
                    return Paged(deleted.Where(d => d.Value.Ticks > (ticks ?? 0)).OrderBy(d => d.Value).Select(d => d.Key), pagesize, page);
                }
            });

            app.MapGet("/{type}/{id}", (string type, string id) =>
            {
                lock (store)
                {
                    var item = store.Find(type, id);
                    return item == null ? Results.NotFound() : Json(item);
                }
            });

            foreach (var type in new[] { "fisharea", "poi" })
            {
                app.MapGet("/" + type + "/{id}/resources", (string id, int? pagesize, int? page) =>
                {
                    lock (store)
                    {
                        if (store.Find(type, id) == null) return Results.NotFound();
                        return Paged(store.Resources.Where(r => Store.Text(r, "Owner") == type + "/" + id)
                            .Select(r => new { Id = Store.Text(r, "Id"), ResouceType = Store.Text(r, "ResouceType") }), pagesize, page);
                    }
                });
            }

            app.MapGet("/fishingspot/{id}/pictures", (string id, int? pagesize, int? page) =>
            {
                lock (store)
                {
                    if (store.Find("fishingspot", id) == null) return Results.NotFound();
                    return Paged(store.Pictures.Where(p => Store.Text(p, "FishingSpot") == id)
                        .Select(p => new { Id = Store.Text(p, "Id"), MimeType = Store.Text(p, "MimeType") }), pagesize, page);
                }
            });

            // Images as base64 text; one size is kept, so the size segment is accepted and ignored.
            app.MapGet("/picture/{id}/{size:int?}", (string id) => Image(store, store.Pictures, id));
            app.MapGet("/resource/{id}/{size:int?}", (string id) => Image(store, store.Resources, id));

            app.MapPost("/profile", async (HttpRequest request) =>
            {
                var body = await ReadJson(request);
                var name = body == null ? null : Store.Text(body, "UserName");
                var secret = body == null ? null : Store.Text(body, "Secret");
                if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(secret)) return Results.BadRequest();
                lock (store)
                {
                    if (store.Users.ContainsKey(name)) return Results.Conflict();
                    var user = new JsonObject { ["Id"] = Guid.NewGuid().ToString(), ["UserName"] = name, ["Secret"] = secret, ["Email"] = Store.Text(body, "Email") };
                    store.Users[name] = user;
                    return Json(new { Id = Store.Text(user, "Id"), UserName = name, Email = Store.Text(user, "Email") });
                }
            });

            app.MapPost("/token/basic", (HttpContext context) =>
            {
                var auth = context.Request.Headers.Authorization.ToString();
                if (auth.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                {
                    string pair;
                    try { pair = Encoding.UTF8.GetString(Convert.FromBase64String(auth.Substring(6).Trim())); }
                    catch (FormatException) { pair = ""; }
                    var colon = pair.IndexOf(':');
                    lock (store)
                    {
                        if (colon > 0 && store.Users.TryGetValue(pair.Substring(0, colon), out var user)
                            && Store.Text(user, "Secret") == pair.Substring(colon + 1))
                        {
                            var key = Guid.NewGuid().ToString("N");
                            store.Tokens.Add(key);
                            return Json(new { TokenKey = key });
                        }
                    }
                }
                context.Response.Headers.WWWAuthenticate = "Basic realm=\"IxvaZo\"";
                return Results.Unauthorized();
            });

            app.MapPost("/fishingspot", async (HttpRequest request) =>
            {
                if (!Authorized(store, request)) return Results.Unauthorized();
                var body = await ReadJson(request);
                if (body == null || string.IsNullOrEmpty(Store.Text(body, "Name"))
                    || !(body["Latitude"] is JsonValue lat && lat.TryGetValue(out double _))
                    || !(body["Longitude"] is JsonValue lon && lon.TryGetValue(out double _)))
                    return Results.BadRequest();
                var spot = new JsonObject { ["Id"] = Guid.NewGuid().ToString() };
                foreach (var key in new[] { "Name", "StreetName", "HouseNumber", "ZipCode", "City", "Note", "Latitude", "Longitude" })
                    spot[key] = body[key]?.DeepClone();
                spot["Modified"] = Store.Now();
                lock (store) store.Items["fishingspot"].Add(spot);
                return Results.Text(spot.ToJsonString(), "application/json", statusCode: 201);
            });

            app.MapPost("/fishingspot/{id}/pictures", async (HttpRequest request, string id) =>
            {
                if (!Authorized(store, request)) return Results.Unauthorized();
                var text = (await new StreamReader(request.Body).ReadToEndAsync()).Trim().Trim('"');
                byte[] image;
                try { image = Convert.FromBase64String(text); }
                catch (FormatException) { return Results.BadRequest(); }
                if (image.Length == 0) return Results.BadRequest();
                lock (store)
                {
                    if (store.Find("fishingspot", id) == null) return Results.NotFound();
                    var picture = new JsonObject { ["Id"] = Guid.NewGuid().ToString(), ["MimeType"] = "image/jpeg", ["FishingSpot"] = id, ["Image"] = Convert.ToBase64String(image) };
                    store.Pictures.Add(picture);
                    return Results.Text(JsonSerializer.Serialize(new { Id = Store.Text(picture, "Id"), MimeType = "image/jpeg" }), "application/json", statusCode: 201);
                }
            });

            return app;
        }

        /// <summary>A water in a list goes without its shape (ShapeSize and ModifiedShape stay).</summary>
        private static JsonObject Listed(string type, JsonObject item)
        {
            var copy = item.DeepClone().AsObject();
            if (type == "fisharea") copy.Remove("AreaStringZip");
            return copy;
        }

        private static IResult Paged<T>(System.Collections.Generic.IEnumerable<T> all, int? pagesize, int? page)
        {
            var items = all.ToList();
            var size = pagesize > 0 ? pagesize.Value : DefaultPageSize;
            var number = page > 0 ? page.Value : 1;
            return Json(new { List = items.Skip((number - 1) * size).Take(size).ToList(), Total = items.Count, Page = number, PageSize = size });
        }

        private static IResult Image(Store store, System.Collections.Generic.List<JsonObject> list, string id)
        {
            lock (store)
            {
                var image = list.Where(i => Store.Text(i, "Id") == id).Select(i => Store.Text(i, "Image")).FirstOrDefault();
                return string.IsNullOrEmpty(image) ? Results.NotFound() : Results.Text(image, "text/plain");
            }
        }

        /// <summary>The client sends "Authorization: token=KEY".</summary>
        private static bool Authorized(Store store, HttpRequest request)
        {
            var auth = request.Headers.Authorization.ToString().Trim();
            if (!auth.StartsWith("token=", StringComparison.OrdinalIgnoreCase)) return false;
            lock (store) return store.Tokens.Contains(auth.Substring(6));
        }

        /// <summary>Bodies come as application/vnd.svn+json, so they are read here, not bound.</summary>
        private static async Task<JsonObject> ReadJson(HttpRequest request)
        {
            var text = await new StreamReader(request.Body).ReadToEndAsync();
            try { return JsonNode.Parse(text) as JsonObject; }
            catch (JsonException) { return null; }
        }

        private static IResult Json(object value)
        {
            return Results.Text(JsonSerializer.Serialize(value, JsonOptions), "application/json");
        }
    }
}
