// Starts one stand-in of this folder until it is stopped (Ctrl+C):
//   pmone ROLLS.json [PORT]   the PMOne roll service (default port 5080)
//   mongo [PORT]              the MongoDB stand-in (default port 27017)
namespace Stubs
{
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            switch (args.FirstOrDefault())
            {
                case "pmone":
                    var app = await PMOneService.StartAsync(args[1], args.Length > 2 ? int.Parse(args[2]) : 5080);
                    Console.WriteLine("PMOne stand-in on " + string.Join(", ", app.Urls));
                    await app.WaitForShutdownAsync();
                    break;
                case "mongo":
                    using (var mongo = new MongoStandIn(args.Length > 1 ? int.Parse(args[1]) : 27017))
                    {
                        Console.WriteLine("MongoDB stand-in on 127.0.0.1:" + mongo.Port);
                        await Task.Delay(Timeout.Infinite);
                    }
                    break;
                default:
                    Console.Error.WriteLine("usage: pmone ROLLS.json [PORT] | mongo [PORT]");
                    Environment.Exit(2);
                    break;
            }
        }
    }
}
