/*
 * Converts the .lxf file at a path to .ldr form. It honours a cancellation token and takes
 * optional progress reports.
 */
using System;
using System.Threading;
using Studio.DataModel.Info;

namespace Studio.Application.Services
{
    public interface ILDDToLDrawConverter
    {
        string ConvertLxfToLdr(string filePath, CancellationToken cancellationToken, IProgress<BasicProgressData> progressUpdate = null);
    }
}
