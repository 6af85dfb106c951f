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
        /// <summary>
        /// There is one farm per test run, built by whichever test first reads Current. Lazy's
        /// default mode builds it only once even under concurrent access.
        /// </summary>
        private static readonly Lazy<Farm> instance = new Lazy<Farm>(() => new Farm());

        private Farm()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            // A fresh name per run keeps this run's config file and mails apart from those of
            // earlier runs.
            string run = Path.Combine(Path.GetTempPath(), "quabeno-tests-" + Guid.NewGuid().ToString("N"));
            WebConfigPath = run + ".config";
            MailDrop = Directory.CreateDirectory(run + "-maildrop").FullName;
            // Mail goes as files into MailDrop rather than to a server, which lets tests read what
            // was sent.
            File.WriteAllText(WebConfigPath, "<?xml version=\"1.0\"?><configuration><system.web></system.web><system.net><mailSettings>"
                + "<smtp deliveryMethod=\"SpecifiedPickupDirectory\" from=\"sharepoint@farm.test\"><specifiedPickupDirectory pickupDirectoryLocation=\"" + MailDrop + "\" />"
                + "</smtp></mailSettings></system.net></configuration>");
            // Browser uses this host and port for the Host header and the server name of every
            // request.
            Url = new Uri("http://farm.test/");
            Site = FarmSetup.Start(Url, Owner, Path.Combine(folder, "Features"), WebConfigPath);
        }

        public static Farm Current { get { return instance.Value; } }
        public Uri Url { get; private set; }
        public string WebConfigPath { get; private set; }
        /// <summary>The folder the web application's mail settings drop sent mails into (.eml files).</summary>
        public string MailDrop { get; private set; }
        public SPSite Site { get; private set; }
    }
}
