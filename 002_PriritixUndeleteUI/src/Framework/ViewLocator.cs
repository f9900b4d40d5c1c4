using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Priritix.Undelete.UI.Framework
{
    public static class ViewLocator
    {
        private static readonly Dictionary<Type, UIElement> views =
            new Dictionary<Type, UIElement>();

        private static readonly Queue<IScreen> _pendingViews =
            new Queue<IScreen>();

        private static readonly DispatcherTimer _timer =
            new DispatcherTimer();

        /// <summary>
        /// Derives the view type by removing every "Model" from the view model's type name and
        /// cutting at the first comma, e.g. "App.ViewModels.MainViewModel, App" becomes
        /// "App.Views.MainView". Without an assembly name, Type.GetType searches only the calling
        /// assembly and mscorlib.
        /// </summary>
        public static UIElement Locate(object viewModel, bool isDialog)
        {
            //logic for locating the view

            var typeName = viewModel.GetType().AssemblyQualifiedName.Replace("Model", string.Empty);
            if (typeName.IndexOf(',') >= 0)
                typeName = typeName.Substring(0, typeName.IndexOf(','));

            var viewType = Type.GetType(typeName);
            if (viewType == null)
                throw new Exception(string.Concat("Framework: Could not find view: ", typeName));

            // Non-dialog views are cached per view type and reused, unless the cached one is still
            // the content of a window (open or closed); then a new one replaces it. Dialogs always
            // get a new instance.
            if (!isDialog && views.ContainsKey(viewType) && !(LogicalTreeHelper.GetParent(views[viewType]) is Window))
                return views[viewType];

            var view = (UIElement)Activator.CreateInstance(viewType);

            // Windows are not cached, because a closed WPF window cannot be shown again.
            if (!isDialog && !(view is Window))
                views[viewType] = view;

            // A cached view is reused for later view models of its type, so the screen flagged is
            // the one the view shows when it loads (its DataContext, set by ViewModelBinder).
            if (view is Control && viewModel is IScreen)
            {
                var screen = (IScreen)viewModel;
                ((Control) view).Loaded += (sender,
                                            args) => OnLoaded(((Control) sender).DataContext as IScreen ?? screen);
            }
            return view;
        }
        private static void TimerOnTick(object sender, EventArgs eventArgs)
        {
            if (_pendingViews.Count == 0)
            {
                _timer.Stop();
            }
            else
            {
                _pendingViews.Dequeue().IsViewLoaded = true;

                if (_pendingViews.Count == 0)
                    _timer.Stop();
            }
        }

        /// <summary>
        /// Loaded screens are queued, and the timer flags one per 100 ms tick. Three views loading
        /// together are flagged at roughly 100, 200 and 300 ms.
        /// </summary>
        private static void OnLoaded(IScreen screen)
        {
            _pendingViews.Enqueue(screen);

            if (!_timer.IsEnabled)
            {
                _timer.Interval = new TimeSpan(0, 0, 0, 0, 100);
                _timer.IsEnabled = true;
                _timer.Tick -= TimerOnTick;
                _timer.Tick += TimerOnTick;
            }

            // The first pending screen starts the timer. TimerOnTick stops it once the queue is
            // empty.
            if (_pendingViews.Count == 1)
                _timer.Start();
        }

        public static UIElement Locate(object viewModel)
        {
            return Locate(viewModel, false);
        }
    }
}
