using System;

namespace Studio.Application.Services.InstructionMaker
{
    /// <summary>
    /// Keeps track of all InstructionMode-related settings.
    /// </summary>
    public class InstructionModeStateService: IInstructionModeStateService
    {
        
        private bool _useCMYKColor = false;

        /// <summary>
        /// Called when the CMYK value changes
        /// </summary>
        public event Action<bool> UseCMYKColorChanged;

        public bool UseCMYKColor
        {
            get => _useCMYKColor;
            set
            {
                // Setting the same value raises no event. Use ForceUpdateCMYK to re-notify
                // listeners anyway.
                if (_useCMYKColor == value) { return; }
                ForceUpdateCMYK(value);
            }
        }

        /// <summary>
        /// Always stores the value and raises the event, even when it has not changed.
        /// </summary>
        public void ForceUpdateCMYK(bool value)
        {
            _useCMYKColor = value;
            UseCMYKColorChanged?.Invoke(value);
        }
    }
}
