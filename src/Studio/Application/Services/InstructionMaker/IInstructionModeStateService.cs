using System;

namespace Studio.Application.Services.InstructionMaker
{
    /// <summary>
    /// State of the instruction mode: whether CMYK colours are used.
    /// </summary>
    public interface IInstructionModeStateService
    {
        event Action<bool> UseCMYKColorChanged;
        bool UseCMYKColor { get; set; }
        void ForceUpdateCMYK(bool value);
    }
}
