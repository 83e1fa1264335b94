// Stand-in for the host platform's kernel, smart model merger and synchronizer, which can't be
// had here. The kernel keeps the saved models in memory, one per UBIKID.
using System;
using System.Collections.Generic;
using UBIK.SmartModelling.Common.CommonAccess;
using UBIK.SmartModelling.Common.Models;

namespace UBIK.Kernel
{
    /// <summary>
    /// The kernel a save goes to.
    /// </summary>
    public class UBIKEnvironment
    {
        public Dictionary<Guid, SMObject> Models { get; } = new Dictionary<Guid, SMObject>();
    }
}

namespace UBIK.SmartModelling.Common.Merger
{
    public enum MergeMode
    {
        UpdateAll
    }

    public static class SmartModelMerger
    {
        /// <summary>
        /// Puts the source's models into the target, one per id: a model whose id the target
        /// holds already replaces it. Only a merge of every model (all flags false) is done.
        /// </summary>
        public static Situation Merge(Situation source, Situation target, bool mergeOrphans, bool mergeOnlyRoot, bool ignoreDeletedRoot, MergeMode mode)
        {
            Dictionary<Guid, int> indexById = new Dictionary<Guid, int>();
            for (int i = 0; i < target.AllModels.Count; i++)
            {
                indexById[target.AllModels[i].UBIKID] = i;
            }
            foreach (SMObject model in source.AllModels)
            {
                int index;
                if (indexById.TryGetValue(model.UBIKID, out index))
                {
                    target.AllModels[index] = model;
                }
                else
                {
                    indexById[model.UBIKID] = target.AllModels.Count;
                    target.AllModels.Add(model);
                }
            }
            return target;
        }
    }
}

namespace UBIK.SmartModelling.Common.Synchronizer
{
    public class PerformanceMetrics
    {
    }

    public static class SmartModelSynchronizer
    {
        /// <summary>
        /// Stores each model of the situation in the provider's kernel, a second save of the same
        /// id replacing the first, and returns a situation of what it stored.
        /// </summary>
        public static Situation SaveToKernel(SmartModelProvider provider, Situation situation, ref PerformanceMetrics metrics)
        {
            Situation saved = new Situation();
            foreach (SMObject model in situation.AllModels)
            {
                provider.Environment.Models[model.UBIKID] = model;
                saved.AllModels.Add(model);
            }
            return saved;
        }
    }
}
