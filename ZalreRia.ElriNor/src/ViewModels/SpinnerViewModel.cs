/*
 * Spinner screen that adds no state, properties or actions to Screen.
 */
using Caliburn.Micro;

namespace ZalreRia.ElriNor.ViewModels
{
    class SpinnerViewModel : Screen
    {
        public SpinnerViewModel()
        {
        }
    }
}
