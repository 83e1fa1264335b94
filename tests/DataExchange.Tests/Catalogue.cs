/*
 * Writes catalogue XML for the tests from string pieces and reads it back through the catalogue
 * importer. A test nests Localization and Edit output into Property and Class markup and joins the
 * results. Build then wraps the result in a Catalog root, saves it to a new temp file and returns
 * the importer's Situation. Named picks a model from that Situation by type and name.
 */
using System;
using System.IO;
using System.Linq;
using UBIK.SmartModelling.Common.Models;

namespace UBIK.SmartModelling.DataExchange.Tests
{
    /// <summary>
    /// Writes small catalogue exports for the tests, and finds a model by name.
    /// </summary>
    internal static class Catalogue
    {
        public static T Named<T>(Situation situation, string name) where T : SMObject
        {
            // Single throws when no model or several models of that type carry the name, so a test
            // fails here on a duplicate.
            return situation.AllModels.OfType<T>().Single(model => model.Name == name);
        }

        public static string Write(string body)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            File.WriteAllText(path, "<Catalog>" + body + "</Catalog>");
            return path;
        }

        public static Situation Build(string body)
        {
            return new ComosSmartModelImporter(Write(body)).BuildSmartModelSituation();
        }

        public static string Class(string uid, string globals, string elements = "", string localizations = "")
        {
            // Arguments are inserted without escaping, so they must already be valid XML; the
            // tests write "&" as "&amp;".
            return "<Object uid=\"" + uid + "\"><Globals>" + globals + "</Globals><Localizations>" + localizations + "</Localizations><Elements>" + elements + "</Elements></Object>";
        }

        public static string Property(string uid, string globals, string settings = "<SyncMethod>0</SyncMethod>")
        {
            return "<Element uid=\"" + uid + "\"><Globals>" + globals + "</Globals><Settings>" + settings + "</Settings></Element>";
        }

        public static string Edit(string name, string type)
        {
            return "<Name>" + name + "</Name><Type>" + type + "</Type><ControlType>ComosSUIEdit.SUIEdit</ControlType>";
        }

        public static string Localization(int lcid, string description)
        {
            return "<Localization lcid=\"" + lcid + "\"><Description>" + description + "</Description></Localization>";
        }
    }
}
