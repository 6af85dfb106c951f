using System;
using System.IO;
using Microsoft.SharePoint;
using Quabeno.Example.Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Quabeno.Tests
{
    /// <summary>The farm as the program starts it: both parts deployed on a new site (the farm lives as long as the test run).</summary>
    public sealed class Farm
    {
        public const string Owner = "owner@farm.test";
        private static readonly Lazy<Farm> instance = new Lazy<Farm>(() => new Farm());

        private Farm()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            WebConfigPath = Path.Combine(Path.GetTempPath(), "quabeno-tests-" + Guid.NewGuid().ToString("N") + ".config");
            File.WriteAllText(WebConfigPath, "<?xml version=\"1.0\"?><configuration><system.web></system.web></configuration>");
            Url = new Uri("http://farm.test/");
            Site = FarmSetup.Start(Url, Owner, Path.Combine(folder, "Features"), WebConfigPath);
        }

        public static Farm Current { get { return instance.Value; } }
        public Uri Url { get; private set; }
        public string WebConfigPath { get; private set; }
        public SPSite Site { get; private set; }
    }
}
