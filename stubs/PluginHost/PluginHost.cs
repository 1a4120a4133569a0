// Stand-in host: does only the host program's part of loading a plug-in and calling it.
//   PluginHost <plugin.dll> config
//   PluginHost <plugin.dll> publish <articles.xml>
namespace SoukeyPlugins
{
    using System;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Reflection;

    public static class PluginHost
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length < 2 || (args[1] == "publish" && args.Length < 3))
            {
                Console.Error.WriteLine("usage: PluginHost <plugin.dll> config | publish <articles.xml>");
                return 2;
            }
            Assembly assembly = Assembly.LoadFrom(Path.GetFullPath(args[0]));
            Type type = assembly.GetTypes().First(t => typeof(IPlugins).IsAssignableFrom(t) && !t.IsInterface && !t.IsAbstract);
            IPlugins plugin = (IPlugins)Activator.CreateInstance(type);
            if (args[1] == "config")
            {
                plugin.Config();
                return 0;
            }
            DataSet articles = new DataSet();
            articles.ReadXml(args[2]);
            plugin.PublishData(articles.Tables[0]);
            Console.WriteLine("handed " + articles.Tables[0].Rows.Count + " articles to the plug-in");
            return 0;
        }
    }
}
