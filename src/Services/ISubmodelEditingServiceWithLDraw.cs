/*
 * Extends ISubmodelEditingService with a settable editing LDrawPart and a list of previously
 * edited parts.
 */
using System.Collections.Generic;
using Studio.Application.Services;

namespace Services
{
    public interface ISubmodelEditingServiceWithLDraw : ISubmodelEditingService
    {
        LDrawPart EditingPart { get; set; }
        List<LDrawPart> EditingPartHistoryList { get; }
    }
}
