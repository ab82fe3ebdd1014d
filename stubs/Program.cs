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
                default:
                    Console.Error.WriteLine("usage: pmone ROLLS.json [PORT] | mongo [PORT]");
                    Environment.Exit(2);
                    break;
            }
        }
    }
}
