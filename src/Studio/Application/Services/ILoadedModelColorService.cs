/*
 * Exposes the loaded model's current colors as a list of integers.
 */
using System.Collections.Generic;

namespace Studio.Application.Services
{
    public interface ILoadedModelColorService
    {
        List<int> CurrentColors { get; }
    }
}
