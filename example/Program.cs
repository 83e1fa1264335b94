/*
 * Chooses an importer by the argument's extension: ".xml" in any letter case goes to the catalogue
 * importer, and anything else goes to the workbook importer with "Plant". Both importers are given
 * the same new kernel environment. The program prints each model that RunAutoImport returns and
 * then the count in that environment's Models.
 */
using System;
using System.IO;
using System.Linq;
using UBIK.Kernel;
using UBIK.SmartModelling.Common.Models;

namespace UBIK.SmartModelling.DataExchange.Example
{
    /// <summary>
    /// Imports a catalogue XML export (.xml) or an Excel workbook into a new kernel environment and
    /// prints each model it got back, then how many models the kernel holds.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                // A wrong argument count gives exit code 2 before anything is built, while a
                // completed run gives 0.
                Console.Error.WriteLine("usage: dotnet run --project example -- FILE (.xml catalogue or Excel workbook)");
                return 2;
            }

            UBIKEnvironment environment = new UBIKEnvironment();
            SmartModelImporter importer;
            if (".xml".Equals(Path.GetExtension(args[0]), StringComparison.OrdinalIgnoreCase))
            {
                importer = new ComosSmartModelImporter(args[0], environment: environment);
            }
            else
            {
                importer = new OleDBSmartModelImporter(args[0], "Plant") { UbikEnvironment = environment };
            }

            foreach (SMObject model in importer.RunAutoImport().AllModels)
            {
                // Each line holds the type, Namespace.Name and the quoted Description. The
                // per-language pairs follow in brackets only when there are any, e.g. [de:
                // Ausrüstung], and a property also gets " = " and its value.
                string descriptions = string.Join(", ", model.DescriptionsByLanguage.Select(pair => pair.Key + ": " + pair.Value));
                Console.Write(model.GetType().Name + " " + model.Namespace + "." + model.Name + " \"" + model.Description + "\"");
                Console.Write(descriptions.Length > 0 ? " [" + descriptions + "]" : "");
                Console.WriteLine(model is SMProperty ? " = " + ((SMProperty)model).PropertyValue : "");
            }
            Console.WriteLine("The kernel holds " + environment.Models.Count + " models.");
            return 0;
        }
    }
}
