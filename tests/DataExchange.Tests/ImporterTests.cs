/*
 * Exercises the two smart-model importers and their shared base class. A small catalogue file is
 * written once and reused by the catalogue tests, which check saving into a kernel environment,
 * the asynchronous build and how absent inputs are handled. A nested importer subclass calls the
 * base class's event helpers directly, so event delivery is checked without any file.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UBIK.Kernel;
using UBIK.SmartModelling.Common.Models;
using Xunit;
using static UBIK.SmartModelling.DataExchange.Tests.Catalogue;

namespace UBIK.SmartModelling.DataExchange.Tests
{
    public class ImporterTests
    {
        /// <summary>
        /// The field is static, so every catalogue test reads the same file.
        /// </summary>
        private static readonly string CataloguePath = Write(Class("C1", "<Name>Pump</Name>", Property("P1", Edit("Tag", "A"))));

        /// <summary>
        /// A caller's importer that reports through the base class.
        /// </summary>
        private class ReportingImporter : BaseImporter
        {
            public override void StartImport()
            {
                OnImportEvent(this, new ImportEventArgs { EventText = "started" });
                OnImportProgress(this, new ImportProgressEventArgs { Progress = 50 });
            }
        }

        [Fact]
        public void RunAutoImportSavesEveryModelToTheKernel()
        {
            UBIKEnvironment environment = new UBIKEnvironment();

            // Passing the environment lets the test compare what the importer reports as saved
            // with what actually landed in the kernel.
            Situation saved = new ComosSmartModelImporter(CataloguePath, environment: environment).RunAutoImport();

            Assert.Equal(8, saved.AllModels.Count);
            Assert.Equal(saved.AllModels.Count, environment.Models.Count);
            // Same rather than Equal: the kernel must hold the very objects returned, keyed by
            // their UBIKID.
            Assert.All(saved.AllModels, model => Assert.Same(model, environment.Models[model.UBIKID]));
            Assert.All(saved.AllModels, model => Assert.True(model.AreDirectDependenciesSpecified));
        }

        [Fact]
        public async Task BuildSmartModelSituationAsyncReturnsTheBuiltSituation()
        {
            Task<Situation> build = new ComosSmartModelImporter(CataloguePath).BuildSmartModelSituationAsync();

            // Racing the build against a 30-second delay turns a hang into a failed assertion
            // instead of a stuck test run.
            Assert.Same(build, await Task.WhenAny(build, Task.Delay(TimeSpan.FromSeconds(30))));
            Assert.Equal(new[] { "Pump", "NAMEDBASECLASS" }, (await build).AllModels.OfType<SMMetaClass>().Select(model => model.Name));
        }

        [Fact]
        public void BaseImporterRaisesEventsToListenersOnly()
        {
            ReportingImporter importer = new ReportingImporter();
            string text = null;
            int progress = 0;
            importer.ImportEvent += (sender, e) => text = e.EventText;
            importer.ImportProgress += (sender, e) => progress = e.Progress;

            importer.StartImport();
            // A second importer with no subscribers must still run without throwing and must leave
            // the captured values untouched.
            new ReportingImporter().StartImport();

            Assert.Equal(("started", 50), (text, progress));
        }

        [Fact]
        public void MissingCatalogueGivesEmptySituationAndMissingWorkbookThrows()
        {
            string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

            // A whitespace path and a missing .xml both yield an empty situation, whereas a
            // missing workbook surfaces as FileNotFoundException.
            Assert.Empty(new ComosSmartModelImporter(" ").BuildSmartModelSituation().AllModels);
            Assert.Empty(new ComosSmartModelImporter(missing + ".xml").BuildSmartModelSituation().AllModels);
            Assert.Throws<FileNotFoundException>(() => new OleDBSmartModelImporter(missing + ".xlsx").BuildSmartModelSituation());
        }
    }
}
