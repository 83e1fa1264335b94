using System.Threading.Tasks;
using UBIK.Kernel;
using UBIK.SmartModelling.Common.CommonAccess;
using UBIK.SmartModelling.Common.Merger;
using UBIK.SmartModelling.Common.Models;
using UBIK.SmartModelling.Common.Synchronizer;


namespace UBIK.SmartModelling.DataExchange
{
    /// <summary>
    /// Subclasses supply only the situation building; merging, marking and saving are shared here.
    /// </summary>
    public abstract class SmartModelImporter
    {
        /// <summary>
        /// The environment whose kernel Save stores the models in.
        /// </summary>
        public UBIKEnvironment UbikEnvironment { get; set; }

        /// <summary>
        /// Constructs a Ubik smart model situation. Implement as needed.
        /// It needs not be thread safe, as calls are synchronized within the importer.
        /// It will also always return a valid, non-null situation.
        /// </summary>
        /// <returns></returns>
        protected abstract Situation InternalBuildSmartModelSituation();

        /// <summary>
        /// Imports the 3rd Party models and saves the model into the kernel.
        /// </summary>
        /// <returns>Returns the imported model.</returns>
        public Situation RunAutoImport()
        {
            // Building runs before saving, so the saved snapshot is the merged one with every
            // model marked as having its direct dependencies specified.
            var model = this.BuildSmartModelSituation();
            // The situation returned by the synchronizer is returned, not the one passed in.
            return this.Save(model);
        }

        /// <summary>
        /// Builds the situation in an asynchronous way.
        /// </summary>
        /// <returns></returns>
        public Task<Situation> BuildSmartModelSituationAsync()
        {
            // No Try, we want clients to throw the eventual exception
            return Task.Run<Situation>(BuildSmartModelSituation);
        }

        /// <summary>
        /// Builds a UBIK smart model situation.
        /// </summary>
        /// <returns></returns>
        public Situation BuildSmartModelSituation()
        {
            // The implementation promises a non-null situation, so no null check follows.
            Situation importedSituation = InternalBuildSmartModelSituation();

            // This is here because the preview requires it
            // Merge sets the owner situation to the other situations (namely the 3rd party)
            importedSituation = SmartModelMerger.Merge(importedSituation, new Situation(), mergeOrphans: false, mergeOnlyRoot: false, ignoreDeletedRoot: false, mode: MergeMode.UpdateAll);

            // Mark all the models so the merge works in the UI
            foreach (var imported in importedSituation.AllModels)
            {
                // Set on every model after the merge, so models added by the merge are marked too.
                imported.AreDirectDependenciesSpecified = true;
            }

            return importedSituation;
        }

        /// <summary>
        /// Saves the situation with the kernel.
        /// </summary>
        /// <param name="situation"></param>
        /// <returns></returns>
        public Situation Save(Situation situation)
        {
            // Passed by ref for the synchronizer to fill; the value is discarded after the call.
            PerformanceMetrics metrics = null;
            return SmartModelSynchronizer.SaveToKernel(GetSmartModelProvider(UbikEnvironment), situation, ref metrics);
        }

        /// <summary>
        /// Returns the smart model provider of the environment's kernel.
        /// </summary>
        protected SmartModelProvider GetSmartModelProvider(UBIKEnvironment environment)
        {
            return new SmartModelProvider(environment);
        }
    }
}
