/*
 * Base view model on ReactiveUI whose OnClosed subject carries a bool signal when a window closes.
 */
using ReactiveUI;
using System.Reactive.Subjects;

namespace Gml.Launcher.ViewModels.Base
{
    public class ViewModelBase : ReactiveObject
    {
        /// <summary>
        /// Событие закрытия окна
        /// </summary>
        protected internal readonly Subject<bool> OnClosed = new();
    }

    public class WindowViewModelBase : ViewModelBase;
}
