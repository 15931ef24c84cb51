// Stand-in for the licence server: a tiny loopback HTTP program that refuses every request with
// HTTP 403. Usage: LicenceServer [port] (default 5080); point the LicenceUrl setting at it.
using System.Net;

public static class LicenceServer
{
    public static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
        Start(port);
        Console.WriteLine($"Licence stand-in refusing every request on http://127.0.0.1:{port}/");
        Thread.Sleep(Timeout.Infinite);
    }

    /// <summary>Starts refusing on http://127.0.0.1:port/ and returns the listener.</summary>
    public static HttpListener Start(int port)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext context = await listener.GetContextAsync();
                context.Response.StatusCode = (int)HttpStatusCode.Forbidden;
                context.Response.Close();
            }
        });
        return listener;
    }
}
