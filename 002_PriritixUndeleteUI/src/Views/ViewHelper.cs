using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Priritix.Undelete.UI.ViewModels;

namespace Priritix.Undelete.UI.Views
{
    public static class ViewHelper
    {
        /// <summary>
        /// The window that hosts the element, or the element itself when it is a window.
        /// </summary>
        public static Window GetWindow(DependencyObject element)
        {
            return element as Window ?? Window.GetWindow(element);
        }

        /// <summary>
        /// Keeps a deleted-files list's selection and the screen's SelectedDeletedFiles in step,
        /// both ways.
        /// </summary>
        public static void JoinDeletedFilesSelection<T, O>(ListView deletedFilesListView, DeletedFilesScreenViewModelBase<T, O> viewModel) where T : class
        {
            SelectionChangedEventHandler selectionChanged = (sender, args) =>
            {
                // Hands the view model a new list on every selection change.
                var viewModels = new List<DeletedFileViewModel>();
                foreach (var item in deletedFilesListView.SelectedItems)
                {
                    viewModels.Add((DeletedFileViewModel) item);
                }

                viewModel.SelectedDeletedFiles = viewModels;
            };

            viewModel.UpdateDeletedFilesSelection += () =>
            {
                // SelectedItems cannot be edited in Single mode.
                if (deletedFilesListView.SelectionMode != SelectionMode.Single)
                {
                    // Without unsubscribing, Clear would raise SelectionChanged and replace
                    // SelectedDeletedFiles with an empty list before the loop copies it.
                    deletedFilesListView.SelectionChanged -= selectionChanged;
                    deletedFilesListView.SelectedItems.Clear();
                    foreach (var selected in viewModel.SelectedDeletedFiles)
                    {
                        deletedFilesListView.SelectedItems.Add(selected);
                    }
                    deletedFilesListView.SelectionChanged += selectionChanged;
                }
            };
            deletedFilesListView.SelectionChanged += selectionChanged;
        }
    }
}
