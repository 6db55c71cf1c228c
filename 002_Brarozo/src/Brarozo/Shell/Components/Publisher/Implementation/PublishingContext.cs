/*
 * Gives publishers access to the shell's UI from any thread. Dialogs, message boxes and progress
 * indicators run through Executor.OnUIThread, and their results are copied back to the caller.
 * Each dialog method writes its result to a local inside the UI-thread delegate and reads it after
 * OnUIThread returns, with a lock object around both the write and the read. The context also
 * holds an optional Dropbox adapter, which decides whether uploads and deletes are allowed. It
 * keeps the constructing thread's dispatcher, which it uses to report whether the caller is on
 * that thread.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Caliburn.PresentationFramework.RoutedMessaging;
using Brarozo.Shell.Infrastructure.Dialogs;
using Brarozo.Shell.Infrastructure.Utilities;
using Brarozo.Shell.Services.Dropbox;
using solreVan.Core.Coroutine;
using solreVan.Core.Utilities;
using solreVan.Publishing.Contracts;
using solreVan.Publishing.Contracts.Dialogs;
using DialogIcon = solreVan.Publishing.Contracts.Dialogs.DialogIcon;
using MessageBoxButton = System.Windows.MessageBoxButton;
using SaveAsDialogResult = solreVan.Publishing.Contracts.Dialogs.SaveAsDialogResult;

namespace Brarozo.Shell.Components.Publisher.Implementation
{
	internal partial class PublishingContext : IPublishingContext
	{
		/// <summary>
		/// Used as the fallback owner by the progress methods and by Inform(message).
		/// </summary>
		private readonly Window owner;

		private readonly IDropboxAdapter dropboxAdapter;

		/// <summary>
		/// Captured in the constructor, so IsOnUIThread is true only on the thread that created
		/// this context.
		/// </summary>
		private readonly Dispatcher dispatcher;

		/// <summary>
		/// Static, so the delegate cached on the first ShowProxyAuthenticationScreen call is reused
		/// by every instance afterwards.
		/// </summary>
		private static Action proxyAuthenticationAction;

		public Window Owner
		{
			get
			{
				return owner;
			}
		}

		/// <summary>
		/// Without an adapter, IsDropboxConnected is false and both Dropbox methods throw.
		/// </summary>
		public PublishingContext(Window owner)
			: this(owner, null)
		{
		}

		public PublishingContext(Window owner, IDropboxAdapter dropboxAdapter)
		{
			this.owner = owner;
			this.dropboxAdapter = dropboxAdapter;
			dispatcher = Dispatcher.CurrentDispatcher;
		}

		public void ShowProgressIndicator(Window owner, string message = null)
		{
			Executor.OnUIThread(delegate
			{
				// A null owner falls back to the context's own window; HideProgressIndicator does
				// the same.
				WindowUtils.WaitCursorResult(owner ?? Owner, message).Execute(null);
			});
		}

		public void HideProgressIndicator(Window owner = null)
		{
			Executor.OnUIThread(delegate
			{
				WindowUtils.GetHideProgressResult(owner ?? Owner).Execute(null);
			});
		}

		public T ExecuteOnUIThread<T>(Func<T> action)
		{
			// If OnUIThread returns before the delegate has run, the caller gets default(T).
			T result = default(T);
			Executor.OnUIThread(delegate
			{
				result = action();
			});
			return result;
		}

		/// <summary>
		/// Runs the actions in order on the UI thread and returns the last one's result.
		/// </summary>
		public T ExecuteOnUIThread<T>(Func<T>[] actions)
		{
			// An empty array leaves default(T) as the result.
			T result = default(T);
			Executor.OnUIThread(delegate
			{
				foreach (Func<T> action in actions)
				{
					result = action();
				}
			});
			return result;
		}

		public bool? ShowDialog(object viewModel)
		{
			// The lock object is new on each call, so it pairs only this call's write with its
			// read, not separate calls with each other.
			object sync = new object();
			bool? result = null;
			Executor.OnUIThread(delegate
			{
				lock (sync)
				{
					result = WindowUtils.ShowDialog(viewModel);
				}
			});
			lock (sync)
			{
				return result;
			}
		}

		public string[] OpenFile(OpenFileDialogParameter parameter)
		{
			object sync = new object();
			// When the dialog does not close with true, this empty array is returned rather than
			// null, unlike SaveFile and OpenFolder.
			string[] result = new string[0];
			Executor.OnUIThread(delegate
			{
				OpenFileDialogViewModel openFileDialogViewModel = parameter.ToViewModel<OpenFileDialogViewModel>();
				WindowUtils.ShowDialog(openFileDialogViewModel);
				// A null or false dialog result both count as not confirmed.
				if (!openFileDialogViewModel.Result.HasValue || !openFileDialogViewModel.Result.Value)
				{
					return;
				}
				lock (sync)
				{
					result = openFileDialogViewModel.FileNames.ToArray();
				}
			});
			lock (sync)
			{
				return result;
			}
		}

		public string SaveFile(SaveFileDialogParameter parameter)
		{
			object sync = new object();
			// Stays null unless the dialog result is true.
			string result = null;
			Executor.OnUIThread(delegate
			{
				SaveFileDialogViewModel saveFileDialogViewModel = parameter.ToViewModel<SaveFileDialogViewModel>();
				WindowUtils.ShowDialog(saveFileDialogViewModel);
				if (!saveFileDialogViewModel.Result.HasValue || !saveFileDialogViewModel.Result.Value)
				{
				}
				else
				{
					lock (sync)
					{
						result = saveFileDialogViewModel.FileName;
					}
				}
			});
			lock (sync)
			{
				return result;
			}
		}

		public SaveAsDialogResult PromptSaveAsDialog(string initialFileName = null, string saveAsDialogTitle = "Save solreVan Defect Document As", string filter = null)
		{
			object sync = new object();
			// Shell-side result type, converted to the publishing contract type after the UI call.
			Brarozo.Shell.Infrastructure.Dialogs.SaveAsDialogResult dialogResult = null;
			Executor.OnUIThread(delegate
			{
				lock (sync)
				{
					dialogResult = WindowUtils.ShowSaveAsDialog(initialFileName, filter, saveAsDialogTitle);
				}
			});
			lock (sync)
			{
				// A null shell result is passed on as null rather than as an empty contract
				// object.
				if (dialogResult == null)
				{
					return null;
				}
				// Only FileName and ImageQuality are carried into the contract result.
				SaveAsDialogResult result = new SaveAsDialogResult();
				result.FileName = dialogResult.FileName;
				result.ImageQuality = dialogResult.ImageQuality;
				return result;
			}
		}

		public string OpenFolder(OpenFolderDialogParameter parameter)
		{
			object sync = new object();
			// Null unless the dialog closes with true, in which case it holds the selected path.
			string result = null;
			Executor.OnUIThread(delegate
			{
				OpenFolderDialogViewModel openFolderDialogViewModel = parameter.ToViewModel<OpenFolderDialogViewModel>();
				WindowUtils.ShowDialog(openFolderDialogViewModel);
				if (!openFolderDialogViewModel.Result.HasValue || !openFolderDialogViewModel.Result.Value)
				{
				}
				else
				{
					lock (sync)
					{
						result = openFolderDialogViewModel.SelectedPath;
					}
				}
			});
			lock (sync)
			{
				return result;
			}
		}

		public MessageBoxResult Show(string message, string caption, MessageBoxButton button, DialogIcon icon)
		{
			object sync = new object();
			MessageBoxResult result = MessageBoxResult.None;
			Executor.OnUIThread(delegate
			{
				lock (sync)
				{
					// Calls the owner overload with a null owner, so this message box gets no
					// owner window, unlike Inform(message), which passes Owner.
					result = Show(null, message, caption, button, icon);
				}
			});
			lock (sync)
			{
				return result;
			}
		}

		public MessageBoxResult Show(Window owner, string message, string caption, MessageBoxButton button, DialogIcon icon)
		{
			object sync = new object();
			MessageBoxResult result = MessageBoxResult.None;
			Executor.OnUIThread(delegate
			{
				lock (sync)
				{
					// The contract icon is mapped to the shell's icon enum before display.
					result = WindowUtils.ShowMessage(owner, message, caption, button, ToShellDialogIcon(icon));
				}
			});
			lock (sync)
			{
				return result;
			}
		}

		public bool IsOnUIThread
		{
			get
			{
				return dispatcher.CheckAccess();
			}
		}

		/// <summary>
		/// Error, Question and Warning map to their shell counterparts; any other value becomes
		/// Info.
		/// </summary>
		private Brarozo.Shell.Infrastructure.Dialogs.DialogIcon ToShellDialogIcon(DialogIcon icon)
		{
			switch (icon)
			{
				case DialogIcon.Error:
					return Brarozo.Shell.Infrastructure.Dialogs.DialogIcon.Error;
				case DialogIcon.Question:
					return Brarozo.Shell.Infrastructure.Dialogs.DialogIcon.Question;
				case DialogIcon.Warning:
					return Brarozo.Shell.Infrastructure.Dialogs.DialogIcon.Warning;
				default:
					return Brarozo.Shell.Infrastructure.Dialogs.DialogIcon.Info;
			}
		}

		public MessageBoxResult Error(string message)
		{
			object sync = new object();
			MessageBoxResult result = MessageBoxResult.None;
			Executor.OnUIThread(delegate
			{
				lock (sync)
				{
					result = WindowUtils.ShowError(message);
				}
			});
			lock (sync)
			{
				return result;
			}
		}

		public MessageBoxResult Confirm(string message)
		{
			object sync = new object();
			MessageBoxResult result = MessageBoxResult.None;
			Executor.OnUIThread(delegate
			{
				lock (sync)
				{
					result = WindowUtils.ShowConfirm(message);
				}
			});
			lock (sync)
			{
				return result;
			}
		}

		public MessageBoxResult Confirm(string message, MessageBoxButton buttons)
		{
			object sync = new object();
			MessageBoxResult result = MessageBoxResult.None;
			Executor.OnUIThread(delegate
			{
				lock (sync)
				{
					result = WindowUtils.ShowConfirm(message, buttons);
				}
			});
			lock (sync)
			{
				return result;
			}
		}

		public MessageBoxResult Inform(string message)
		{
			object sync = new object();
			MessageBoxResult result = MessageBoxResult.None;
			Executor.OnUIThread(delegate
			{
				lock (sync)
				{
					// Passes the context's window as owner through the object-owner overload
					// below.
					result = Inform(Owner, message);
				}
			});
			lock (sync)
			{
				return result;
			}
		}

		public MessageBoxResult Inform(object owner, string message)
		{
			object sync = new object();
			MessageBoxResult result = MessageBoxResult.None;
			Executor.OnUIThread(delegate
			{
				lock (sync)
				{
					// An owner that is not a Window becomes null through the as cast.
					result = WindowUtils.ShowMessage(owner as Window, message);
				}
			});
			lock (sync)
			{
				return result;
			}
		}

		public MessageBoxResult Warn(string message)
		{
			object sync = new object();
			MessageBoxResult result = MessageBoxResult.None;
			Executor.OnUIThread(delegate
			{
				lock (sync)
				{
					result = WindowUtils.ShowWarning(message);
				}
			});
			lock (sync)
			{
				return result;
			}
		}

		/// <summary>
		/// Unlike the dialog methods, these return nothing, so there is no result to read back.
		/// </summary>
		public void ExecuteOnUIThread(Action action)
		{
			Executor.OnUIThread(action);
		}

		public void ExecuteOnBackgroundThread(Action action)
		{
			Executor.OnBackgroundThread(action);
		}

		public void ExecuteOnBackgroundThread(Action action, RunWorkerCompletedEventHandler uiCallback, ProgressChangedEventHandler progressChanged)
		{
			// The completion and progress handlers are passed to Executor unchanged, along with
			// the action.
			Executor.OnBackgroundThread(action, uiCallback, progressChanged);
		}

		public void ShowProxyAuthenticationScreen()
		{
			// Assigned only on the first call and reused by every later call.
			if (proxyAuthenticationAction == null)
			{
				proxyAuthenticationAction = ShowProxyAuthenticationDialog;
			}
			Executor.OnUIThread(proxyAuthenticationAction);
		}

		public bool IsDropboxConnected
		{
			get
			{
				// True only because an adapter was supplied; the adapter's own state is not
				// checked.
				return dropboxAdapter != null;
			}
		}

		public string UploadToDropbox(string filePath, string folder)
		{
			if (!IsDropboxConnected)
			{
				// Throws a general Exception with a resource message when the context was built
				// without an adapter.
				throw new Exception(Brarozo.Shell.Properties.Resources.PublishingContext_UploadToDropbox_Not_connected_to_dropbox);
			}
			// Returns whatever string the adapter's UploadFile gives back.
			return dropboxAdapter.UploadFile(filePath, folder);
		}

		public void DeleteFromDropbox(string path)
		{
			if (!IsDropboxConnected)
			{
				// Uses the same not-connected message as UploadToDropbox.
				throw new Exception(Brarozo.Shell.Properties.Resources.PublishingContext_UploadToDropbox_Not_connected_to_dropbox);
			}
			dropboxAdapter.DeleteFile(path);
		}
	}
}
