// The example: the host's part of starting the content provider, as the CMS does it.
using System;
using System.Collections.Specialized;
using System.Configuration;
using Telerik.Cms.Engine;
using Telerik.Cms.Engine.Data.Providers;

/// <summary>
/// Registers the provider only after Initialize has returned, so the collection never holds an
/// uninitialized provider under that name.
/// </summary>
static class Program
{
    static void Main()
    {
        var settings = ConfigurationManager.AppSettings;
        string name = settings["providerName"];
        // The indexer of AppSettings returns null for a missing key, so an absent setting reaches
        // Initialize as a null value.
        var config = new NameValueCollection
        {
            { "applicationName", settings["applicationName"] },
            { "connectionStringName", settings["connectionStringName"] }
        };
        var provider = new DefaultProvider();
        provider.Initialize(name, config);
        ContentManager.Providers[name] = provider;
        Console.WriteLine("Application: " + provider.Application);
        Console.WriteLine("SchemaVersion: " + provider.GetVariable("SchemaVersion", true));
    }
}
