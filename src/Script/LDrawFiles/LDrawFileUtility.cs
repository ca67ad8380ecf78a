/*
 * Trims an LDrawFile's submodel list down to the models reachable from its first submodel. A
 * breadth-first walk follows each part whose model is saved as a submodel. The list is then
 * rebuilt from the set of visited models, so submodels that nothing references are dropped. A null
 * file or an empty list is left unchanged.
 */
using System.Collections.Generic;

namespace Script.LDrawFiles
{
    public static class LDrawFileUtility
    {
        public static void RemoveUnreferencedSubmodels(LDrawFile file)
        {
            if (file == null)
            {
                return;
            }
            
            if (file.SubModels.Count == 0)
            {
                return;
            }
            
            var models = new Queue<LDrawModel>();
            var references = new HashSet<LDrawModel>();

            models.Enqueue(file.SubModels[0]);

            while (models.Count != 0)
            {
                var model = models.Dequeue();
                references.Add(model);
                if (model.SubLDrawPartsList != null)
                {
                    foreach (var part in model.SubLDrawPartsList)
                    {
                        // The two Contains checks stop a model from being queued twice, so shared
                        // or mutually referencing submodels neither loop forever nor get
                        // duplicated.
                        if (part.Model.IsSavedAsSubModel && !references.Contains(part.Model) && !models.Contains(part.Model))
                        {
                            models.Enqueue(part.Model);
                        }
                    }
                }
            }

            file.SubModels.Clear();
            file.SubModels.AddRange(references);
        }
    }
}
