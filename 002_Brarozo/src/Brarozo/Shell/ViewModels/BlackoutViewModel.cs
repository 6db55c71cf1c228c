/*
 * Persistable annotation that adds no state or behaviour of its own to AnnotationViewModel.
 */
using A;

namespace Brarozo.Shell.ViewModels
{
    [Persistent]
    internal class BlackoutViewModel : AnnotationViewModel
    {
        public BlackoutViewModel() { }
    }
}
