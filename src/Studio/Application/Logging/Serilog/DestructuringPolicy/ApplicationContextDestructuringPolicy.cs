/*
 * Turns an ApplicationContext into a compact Serilog structure of eight scalar fields: frame rate,
 * version and mode from the application state, plus counts and the submodel flag from the loaded
 * model. Log events that destructure the context therefore carry only these values and not the
 * whole object graph.
 */
using System.Collections.Generic;
using Serilog.Events;
using Studio.DataModel.Contexts;

namespace Studio.Application.Logging.Serilog.DestructuringPolicy
{
    public class ApplicationContextDestructuringPolicy : CustomDestructuringPolicy<ApplicationContext>
    {
        protected override void Destructure(ApplicationContext input, out LogEventPropertyValue result)
        {
            // The short keys such as FPS, V, M and Br are the names that appear in log output, so
            // renaming one changes what log searches must look for. Each value is read from the
            // two nested contexts at the moment the event is destructured.
            var properties = new List<LogEventProperty>
            {
                new LogEventProperty("FPS", new ScalarValue(input.ApplicationState.AverageFramesPerSecond)),
                new LogEventProperty("V", new ScalarValue(input.ApplicationState.Version)),
                new LogEventProperty("M", new ScalarValue(input.ApplicationState.Mode)),
                new LogEventProperty("Br", new ScalarValue(input.LoadedModelContext.Bricks)),
                new LogEventProperty("Col", new ScalarValue(input.LoadedModelContext.Colliders)),
                new LogEventProperty("St", new ScalarValue(input.LoadedModelContext.Steps)),
                new LogEventProperty("Conn", new ScalarValue(input.LoadedModelContext.Connectivities)),
                new LogEventProperty("Submodel", new ScalarValue(input.LoadedModelContext.IsSubmodel))
            };

            result = new StructureValue(properties);
        }
    }
}
