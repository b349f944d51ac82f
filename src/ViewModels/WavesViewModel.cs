/*
 * Holds a single WavesState value and notifies bound views when it changes.
 */
using Caliburn.Micro;

namespace MainApp.ViewModels
{
    internal class WavesViewModel : PropertyChangedBase
    {
        private WavesState _state;

        public WavesState State
        {
            get => _state;
            set => Set(ref _state, value);
        }
    }
}
