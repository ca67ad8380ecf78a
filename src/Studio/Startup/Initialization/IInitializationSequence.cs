/*
 * Supplies the list of steps that make up one initialization run, in order.
 */
using System.Collections.Generic;

namespace Studio.Startup.Initialization
{
    public interface IInitializationSequence
    {
        List<IInitializationStep> GetSteps();
    }
}
