/*
 * Screen that hosts an editable list of FieldViewModel items and closes with a result. Save closes
 * with true, while Close and OnError both close with false, so callers learn through the dialog
 * result whether to keep the edits.
 */
using System;
using System.Linq.Expressions;
using System.Windows;
using System.Collections.ObjectModel;
using Caliburn.PresentationFramework;
using Caliburn.PresentationFramework.Screens;
using solreVan.Core.Utilities;
using Newtonsoft.Json;
using DropNet;
using DropNet.Exceptions;
using solreVan.Publishing.Contracts;
using solreVan.Publishing.Contracts.Adapter;
using solreVan.Publishing.Contracts.Dialogs;
using System.Windows.Controls;
using solreVan.Core.Coroutine;

namespace solreVan.Publishing.Generic
{
    public class ManageFieldsViewModel : Screen, IDisposable
    {

        private ObservableCollection<FieldViewModel> _fieldViewModels = new ObservableCollection<FieldViewModel>();

        /// <summary>
        /// Assigning a new collection notifies the view. Edits inside the existing collection are
        /// reported by ObservableCollection itself.
        /// </summary>
        public ObservableCollection<FieldViewModel> Fields
        {
            get { return _fieldViewModels; }
            set
            {
                _fieldViewModels = value;
                NotifyOfPropertyChange(() => Fields);
            }
        }

        public ManageFieldsViewModel()
        {
        }

        public void Save()
        {
            TryClose(true);
        }

        public void Close()
        {
            TryClose(false);
        }

        /// <summary>
        /// Any reported error closes the screen as a cancel. The exception is not shown here.
        /// </summary>
        public void OnError(Exception exception)
        {
            TryClose(false);
        }

        public void Dispose()
        {
        }
    }
}
