// Stand-in for a member of the engine's customised NUnit (TestContext.CurrentTestExecutionContext),
// which no served NUnit has: the execution context of the test running on this thread.
using NUnit.Framework.Internal;

namespace NUnit.Framework
{
    public static class NUnitExtensions
    {
        extension(TestContext)
        {
            public static TestExecutionContext CurrentTestExecutionContext => TestExecutionContext.CurrentContext;
        }
    }
}
