/*
 * Options copied by value through the writer chain; the default leaves both flags false and the
 * rename map null.
 */
using System.Collections.Generic;

namespace Services.LDraw.Writer
{
    public struct LDrawFileWriteOptions
    {
        public bool IncludeStudioPartData { get; set; }
        public bool WriteWithPriviNexIds { get; set; }
        public Dictionary<string, string> FileNameConversionMap { get; set; }
    }
}
