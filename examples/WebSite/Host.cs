// Serves the example site through System.Web.Hosting, in place of a web server, and prints the page.
using System;
using System.IO;
using System.Web;
using System.Web.Hosting;

public class Host : MarshalByRefObject
{
    static void Main(string[] args)
    {
        string site = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".."));
        var host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", site);
        Console.Write(host.Get(args.Length > 0 ? args[0] : "Default.aspx"));
    }

    public string Get(string page)
    {
        var output = new StringWriter();
        HttpRuntime.ProcessRequest(new SimpleWorkerRequest(page, "", output));
        return output.ToString();
    }
}
