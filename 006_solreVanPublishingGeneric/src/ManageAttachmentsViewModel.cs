/*
 * Drives a window where the user chooses how defect output files are attached: as links to locally
 * saved exports or as Dropbox links, plus extra files of their own. The radio buttons for the two
 * export modes are intercepted in their preview events. Choosing one runs an export (through a
 * save-as dialog, or into a temp folder followed by a Dropbox upload) as a background coroutine,
 * and the option changes only when files come back. Results reach the bound collections through
 * Executor.OnUIThread. A Dropbox upload is remembered, so selecting that mode again reuses it and
 * Cancel deletes the uploaded folder.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Caliburn.PresentationFramework;
using Caliburn.PresentationFramework.RoutedMessaging;
using Caliburn.PresentationFramework.Screens;
using solreVan.Core.Coroutine;
using solreVan.Core.Utilities;
using solreVan.Publishing.Contracts;
using solreVan.Publishing.Contracts.Adapter;
using solreVan.Publishing.Contracts.Dialogs;
using DropNet.Exceptions;
using Newtonsoft.Json;
using Action = System.Action;


namespace solreVan.Publishing.Generic
{
    public class ManageAttachmentsViewModel : Screen, IDisposable
    {

        /// <summary>
        /// Set when the view attaches. The progress indicator, focus handling and the closing guard
        /// all use it, and Dispose clears it.
        /// </summary>
        protected Window View;
        private AttachmentOptionEnum _attachmentOption;
        /// <summary>
        /// Holds the attachments from the last successful Dropbox upload. They are reused when the
        /// Dropbox option is chosen again, and Cancel checks them before deleting.
        /// </summary>
        private IList<Attachment> _dropboxAttachments;
        /// <summary>
        /// Writes the export files under a given path and returns their paths. It is called with a
        /// save-as file name for local links and with a new temp folder for Dropbox.
        /// </summary>
        private readonly AttachmentFunc _exportAttachmentsFunc;

        /// <summary>
        /// Holds the random folder name of the last upload, which Cancel needs in order to delete
        /// it.
        /// </summary>
        private string _dropboxFolder;
        private ObservableCollection<Attachment> _solreVanOutputFiles = new ObservableCollection<Attachment>();
        private ObservableCollection<Attachment> _additionalFiles = new ObservableCollection<Attachment>();
        private readonly string _defectTitle;

        public ManageAttachmentsViewModel(IPublishingContext context, string defectTitle, string trackerBannerUri, AttachmentOptionEnum attachmentOption, AttachmentFunc exportAttachmentsFunc)
        {
            Context = context;
            _defectTitle = defectTitle;
            DisplayName = "Manage Attachments";
            TrackerBannerUri = trackerBannerUri;
            AttachmentOption = attachmentOption;
            _exportAttachmentsFunc = exportAttachmentsFunc;
        }

        protected override void OnViewAttached(object view, object context)
        {
            base.OnViewAttached(view, context);

            View = view as Window;
            // Hooks the preview events so the handlers run before the radio button checks itself.
            // A button that the view lacks is skipped.
            var radio = (view as Window).FindName("EmbedLinksRadioButton");
            if (radio != null)
            {
                (radio as RadioButton).PreviewMouseLeftButtonDown += OnPreviewEmbedLinksRadioButtonSelected;
                (radio as RadioButton).PreviewKeyDown += OnPreviewEmbedLinksRadioButtonSelected;
            }
            var radio1 = (view as Window).FindName("EmbedDropboxLinksRadioButton");
            if (radio1 != null)
            {
                (radio1 as RadioButton).PreviewMouseLeftButtonDown += OnPreviewEmbedDropboxLinksRadioButtonSelected;
                (radio1 as RadioButton).PreviewKeyDown += OnPreviewEmbedDropboxLinksRadioButtonSelected;
            }
            View.Closing += OnAttachedViewClosing;
        }

        private void OnAttachedViewClosing(object sender, CancelEventArgs e)
        {
            // Closing is refused while the window is disabled and allowed again once IsEnabled is
            // true.
            e.Cancel = !View.IsEnabled;
        }

        public string TrackerBannerUri { get; private set; }

        public AttachmentOptionEnum AttachmentOption
        {
            get { return _attachmentOption; }
            set
            {
                _attachmentOption = value;
                NotifyOfPropertyChange(() => AttachmentOption);
            }
        }
        public ObservableCollection<Attachment> solreVanOutputFiles
        {
            get { return _solreVanOutputFiles; }
            set
            {
                _solreVanOutputFiles = value;
                NotifyOfPropertyChange(() => solreVanOutputFiles);
            }
        }
        public ObservableCollection<Attachment> AdditionalFiles
        {
            get { return _additionalFiles; }
            set
            {
                _additionalFiles = value;
                NotifyOfPropertyChange(() => AdditionalFiles);
            }
        }

        public bool CanAttachToDropbox
        {
            // Read from the context on every access. UploadToDropbox checks it again for each
            // file.
            get { return Context.IsDropboxConnected; }
        }

        public IPublishingContext Context { get; private set; }

        public void AddMoreFiles()
        {
            var files = Context.OpenFile(new OpenFileDialogParameter { MultiSelect = true });
            if (files != null && files.Length > 0)
            {
                int counter = 0;
                files.Each(file =>
                {
                    // Skips a file that is already listed under the same Location. The counter
                    // records whether anything was added, so the change is notified only once.
                    if (_additionalFiles.Count(x => x.Location.Equals(file)) == 0)
                    {
                        counter++;
                        // User-added files are stored as copies rather than links, with their UNC
                        // path as Location.
                        _additionalFiles.Add(new Attachment(file) { AttachAsLink = false, Location = PathHelper.GetUNCPath(file) });
                    }
                });
                if (counter > 0)
                {
                    NotifyOfPropertyChange(() => AdditionalFiles);
                }
            }
        }

        public void OnPreviewEmbedLinksRadioButtonSelected(object s, InputEventArgs e)
        {
            // Only the Space key acts as a selection. Any other key passes through unhandled.
            if (e is KeyEventArgs && ((KeyEventArgs)e).Key != Key.Space)
            {
                return;
            }
            var file = Context.PromptSaveAsDialog(_defectTitle.SanitizeFileName(), "Save solreVan Defect Document As", "Word|*.docx|PDF|*.pdf|Image|*.jpg");
            // Marking the event handled stops the radio button from checking itself. The option
            // changes only when the export returns files, so cancelling the dialog leaves the
            // option as it was.
            e.Handled = true;
            if (file != null)
            {
                ExportAttachments(file.FileName, file.ImageQuality);
            }

        }

        public void OnPreviewEmbedDropboxLinksRadioButtonSelected(object s, InputEventArgs e)
        {
            if (e is KeyEventArgs && ((KeyEventArgs)e).Key != Key.Space)
            {
                return;
            }
            e.Handled = true;
            // Choosing the Dropbox mode again while it is already selected does nothing.
            if (AttachmentOption == AttachmentOptionEnum.EmbedDropboxLinkOnly)
            {
                return;
            }
            // Reuses an earlier upload instead of uploading again.
            if (_dropboxAttachments != null && _dropboxAttachments.Count > 0)
            {
                solreVanOutputFiles = new ObservableCollection<Attachment>(_dropboxAttachments);
                AttachmentOption = AttachmentOptionEnum.EmbedDropboxLinkOnly;
            }
            else
            {
                ExportAttachmentToDropbox();
            }
        }

        public void ViewFile(object dataContext)
        {
            var value = dataContext as Attachment;
            if (value != null)
            {
                // An attachment with an empty Location gets an error message instead of a process
                // start.
                if (string.IsNullOrEmpty(value.Location))
                {
                    Context.Error("File [" + value.Location + "] not found.");
                    return;
                }
                try
                {
                    // Opens the path or link with its default handler. A failure is reported to
                    // the user and does not propagate.
                    System.Diagnostics.Process.Start(value.Location);
                }
                catch (Exception e)
                {
                    Context.Error("Cannot open file [" + value.Location + "]. Error: " + e.Message);
                }
            }
        }

        public void RemoveFile(object dataContext)
        {
            var value = dataContext as Attachment;
            if (value != null)
            {
                // Removes the attachment from AdditionalFiles only. An output attachment passed
                // here is not in that list, so nothing changes.
                AdditionalFiles.Remove(value);
                NotifyOfPropertyChange(() => AdditionalFiles);
            }
        }

        private void ExportAttachments(string path, string imageQuality = null)
        {
            // Every exit of the background work below hides this indicator, either directly or
            // through HandleException.
            Context.ShowProgressIndicator(View, "Saving...");
            var backgroundDocuments = new List<IResult>
            {
                new ActionResult(action =>
                {
                    string[] files;
                    try
                    {
                        // Runs off the UI thread. The image quality text from the save dialog is
                        // converted to AttachmentImageQuality.
                        files = _exportAttachmentsFunc(path, imageQuality: imageQuality.ToEnum<AttachmentImageQuality>());
                    }
                    catch (Exception ex)
                    {
                        Executor.OnUIThread(() =>
                        {
                            HandleException(ex);
                        });
                        return null;
                    }
                    Executor.OnUIThread(() =>
                    {
                        Context.HideProgressIndicator(View);
                        if (files != null && files.Length > 0)
                        {
                            // Earlier outputs are replaced, not appended. Each new file becomes a
                            // link whose Location is its UNC path.
                            solreVanOutputFiles.Clear();
                            files.Each(
                                                                filePath =>
                                                                solreVanOutputFiles.Add(new Attachment(filePath)
                                                                {
                                                                    AttachAsLink = true,
                                                                    Location = PathHelper.GetUNCPath(filePath)
                                                                }));

                            NotifyOfPropertyChange(() => solreVanOutputFiles);

                            // The local-links option is set only here, after files came back. With
                            // no files it stays unchanged.
                            AttachmentOption = AttachmentOptionEnum.EmbedLinkOnly;
                        }
                        // Returns focus to this window after the save dialog and the background
                        // work.
                        View.Focus();
                        View.Activate();
                    });
                    return null;
                }, true)
            };
            Executor.Execute(backgroundDocuments);
        }

        private void ExportAttachmentToDropbox()
        {
            Context.ShowProgressIndicator(View, "Uploading file(s) to Dropbox...");
            var backgroundDocuments = new List<IResult>
            {
                new ActionResult(action =>
                {
                    var files = new string[0];
                    try
                    {
                        // Exports into a new temp folder, because these files exist only to be
                        // uploaded.
                        files = _exportAttachmentsFunc(AppUtils.CreateTempFolder());
                    }
                    catch (OutOfMemoryException)
                    {
                          // Out-of-memory failures get their own message. All other failures go
                          // through HandleException.
                          Executor.OnUIThread(() =>
                          {
                              Context.HideProgressIndicator(View);
                              Context.Error("There is not enough memory to process. This is probably because the data is too big.");
                          });
                    	   return null;
                    }
                    
                    catch (Exception ex)
                    {
                        Executor.OnUIThread(() =>
                        {
                            HandleException(ex);
                        });
                        return null;
                    }
                    // When the export yields no files, the indicator is hidden and the option and
                    // collections are left as they were.
                    if (files == null || files.Length == 0)
                    {
                          Executor.OnUIThread(() =>
                          {
                              Context.HideProgressIndicator(View);
                          });
                    }
                    if (files != null && files.Length > 0)
                    {
                        try
                        {
                            var attachments = new ObservableCollection<Attachment>();
                            // Each upload run gets a fresh GUID folder, so one run's files can be
                            // deleted together.
                            var folder = Guid.NewGuid().ToString();
                            files.Each(filePath =>
                            {
                                // Uploads run one after another on this background coroutine. A
                                // null result, returned when Dropbox is not connected, is left
                                // out.
                                var attachment = UploadToDropbox(filePath, folder);
                                if (attachment != null)
                                {
                                    attachments.Add(attachment);
                                }
                            });
                            // The collection, cache, folder and option change together on the UI
                            // thread, and only after every upload has returned. An exception part
                            // way through leaves them untouched and goes to HandleException.
                            Executor.OnUIThread(() =>
                            {
                                Context.HideProgressIndicator(View);
                                solreVanOutputFiles = attachments;
                                _dropboxAttachments = attachments.ToList();
                                _dropboxFolder = folder;
                                AttachmentOption = AttachmentOptionEnum.EmbedDropboxLinkOnly;

                            });
                        }
                        catch (Exception ex)
                        {
                            Executor.OnUIThread(() =>
                            {
                                HandleException(ex);
                            });
                        }
                    }
                    return null;
                }, true)
            };
            Executor.Execute(backgroundDocuments);
        }

        private Attachment UploadToDropbox(string filePath, string folder)
        {
            if (CanAttachToDropbox)
            {
                // The string the context returns becomes the attachment's Location.
                var preResult = Context.UploadToDropbox(filePath, folder);
                return new Attachment(filePath)
                {
                    AttachAsLink = true,
                    Location = preResult
                };
            }

            return null;
        }

        public void Confirm()
        {
            TryClose(true);
        }

        public void Cancel()
        {
            // Deletes the uploaded folder only when an upload produced attachments, then clears
            // both fields so the folder is not deleted twice.
            if (_dropboxAttachments != null && _dropboxAttachments.Count > 0 && !string.IsNullOrEmpty(_dropboxFolder))
            {
                Context.DeleteFromDropbox(_dropboxFolder);
                _dropboxFolder = "";
                _dropboxAttachments = null;
            }
            TryClose(false);
        }

        public void Dispose()
        {
            if (View != null)
            {
                // Unsubscribes the closing guard and drops the window reference.
                View.Closing -= OnAttachedViewClosing;
                View = null;
            }
        }

        private void HandleException(Exception ex)
        {
            Context.HideProgressIndicator(View);
            if (ex is DropboxException)
            {
                var dropBoxEx = (DropboxException)ex;
                // For a Dropbox error that has a response body, the body is parsed as JSON and its
                // "error" entry is shown. Otherwise the exception message is shown.
                if (dropBoxEx.Response != null && !string.IsNullOrEmpty(dropBoxEx.Response.Content))
                {
                    var e = JsonConvert.DeserializeObject<Dictionary<string, object>>(dropBoxEx.Response.Content);
                    Context.Error((string)e["error"]);
                }
                else
                {
                    Context.Error(ex.Message);
                }
            }
            else
            {
                Context.Error(ex.Message);
            }
        }
    }
}
