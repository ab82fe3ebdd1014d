// Stand-in for the PMOne roll service, which can't be had here: it keeps the rolls given to it
// at start, serves those not yet read, and marks a roll read when it is confirmed.
using System.Text.Json.Nodes;

namespace Stubs
{
    public static class PMOneService
    {
        /// <summary>
        /// Starts the service on 127.0.0.1 with the rolls of the JSON file (an array of rolls, each
        /// with its "Barcode"). Port 0 takes a free port; the app's Urls tell which.
        /// </summary>
        public static async Task<WebApplication> StartAsync(string rollsFile, int port)
        {
            List<JsonObject> rolls = JsonNode.Parse(File.ReadAllText(rollsFile)).AsArray().Select(x => x.AsObject()).ToList();
            var readBarcodes = new HashSet<string>();

            var builder = WebApplication.CreateBuilder();
            builder.Logging.ClearProviders();
            var app = builder.Build();
            app.Urls.Add($"http://127.0.0.1:{port}");

            app.Use(async (context, next) =>
            {
                Console.WriteLine($"PMOne {context.Request.Method} {context.Request.Path}{context.Request.QueryString}");
                await next();
            });

            IResult getRolls()
            {
                lock (readBarcodes)
                {
                    return Results.Json(rolls.Where(x => !readBarcodes.Contains((string)x["Barcode"])).ToList());
                }
            }

            IResult readRoll(string barcode)
            {
                lock (readBarcodes)
                {
                    if (!rolls.Any(x => (string)x["Barcode"] == barcode))
                    {
                        return Results.NotFound();
                    }
                    readBarcodes.Add(barcode);
                    return Results.Ok();
                }
            }

            app.MapGet("/GetRolls", getRolls);
            app.MapGet("/APIS_GetRolls", getRolls);
            app.MapPost("/ReadRoll", readRoll);
            app.MapPost("/APIS_ReadRoll", readRoll);

            await app.StartAsync();
            return app;
        }
    }
}
