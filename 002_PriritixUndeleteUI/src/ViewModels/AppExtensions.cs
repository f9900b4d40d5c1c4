/*
 * Builds the list of applications and their file filters from an XML file embedded as a manifest
 * resource. Each Application element becomes an AppExtensions named by its name attribute. Each
 * Filter descendant becomes an AppExtension built from its Extension and Description child
 * elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Reflection;
using Priritix.Logging;

namespace Priritix.Undelete.UI.ViewModels
{
    public class AppExtensions
    {
        public string AppName { get; set; }

        public List<AppExtension> ExtensionList { get; set; }

    }

    public class AvailableExtensions : List<AppExtensions>
    {
        public AvailableExtensions()
        {
            var thisAssembly = Assembly.GetExecutingAssembly();
            // Errors while opening or loading the resource occur outside the try block below, so
            // they reach the caller.
            using var stream = thisAssembly.GetManifestResourceStream("Priritix.Undelete.UI.Properties.AppFilter.xml");
            var doc = XDocument.Load(stream);

            try
            {
                // The whole query is materialised by ToList before AddRange runs. A missing
                // attribute or element therefore throws before anything is added, and the list
                // stays empty after the error is logged.
                AddRange(doc.Descendants("Application").Select(a => new AppExtensions()
                    {
                        AppName = a.Attribute("name").Value,
                        ExtensionList = a.Descendants("Filter").Select(filter => new AppExtension()
                        {
                            Extension = filter.Element("Extension").Value,
                            Name = filter.Element("Description").Value
                        }).ToList()
                    }).ToList());
            }
            catch (Exception ex)
            {
                const string logMsg = "Could not load AppFilter.xml file.";
                LogHelper.Log(ex, logMsg);
            }
        }
    }
}
