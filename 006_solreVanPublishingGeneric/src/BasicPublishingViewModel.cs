/*
 * Loads a publisher's field metadata through a service adapter, shows the fields in a dialog as
 * foundation and non-foundation lists, fills in dependent fields whenever a parent value changes,
 * and submits the chosen values through the same adapter. When the view attaches, it records the
 * window size and hides the window. When it loads, the GetMetadata coroutine fetches fields, binds
 * them, restores the window, and calls PopulateFields. PopulateFields recursively loads
 * dependents, rebuilds both collections and, at the end of the chain, attaches value-change
 * handlers. Settings are kept as XML in PublisherSettings.AdditionalSettingsValues under
 * ConnectionName. They are written after a successful submit or after the field settings dialog,
 * and Cancel restores foundation values from the copy cloned in the constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;
using solreVan.Core.Utilities;
using solreVan.Publishing.Contracts.Adapter;
using System.Windows;
using Caliburn.PresentationFramework.RoutedMessaging;
using Caliburn.PresentationFramework.Filters;
using solreVan.Core.Coroutine;
using System.Diagnostics;
using solreVan.Publishing.Contracts;
using System.Reflection;
using log4net;

namespace solreVan.Publishing.Generic
{
    /// <summary>
    /// Exceptions escaping this view model's Caliburn actions are routed to the OnError method
    /// named here.
    /// </summary>
    [Rescue("OnError")]
    public class BasicPublishingViewModel : PublishingViewModelBase
    {
        /// <summary>
        /// Used only by GetSettings, to note that no readable stored settings exist for the current
        /// connection.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Captured in OnViewAttached before the window is shrunk, and handed back to WindowHelper
        /// once data binding has run.
        /// </summary>
        private Size _originalSize;


        /// <summary>
        /// Becomes true only when the data-binding step finishes without error. Until then
        /// OnFieldPropertyChanged ignores value changes and OnError closes the dialog.
        /// </summary>
        private bool _bindingSuccessFully = false;

        private PublisherSettingStorage _lastSavedFieldSetttings;

        /// <summary>
        /// Foundation fields are sent on submit whenever they hold a non-blank value. Their
        /// selected values are remembered per field name in the stored settings.
        /// </summary>
        private ObservableCollection<FieldViewModel> _foundationFields = new ObservableCollection<FieldViewModel>();

        /// <summary>
        /// Non-foundation fields are sent only when ShowInSubmissionScreen is set. PopulateFields
        /// and FieldSettings replace this collection wholesale through the setter.
        /// </summary>
        private ObservableCollection<FieldViewModel> _nonFoundationFields = new ObservableCollection<FieldViewModel>();

        /// <summary>
        /// GetSettings also writes the settings back into PublisherSettings as a side effect, so
        /// the clone reflects the stored state as it is when the dialog is created.
        /// </summary>
        public BasicPublishingViewModel(IPublishingContext context, PublisherInfo publisherInfo, PublisherSettings settings,
            PublishingRecord publishingRecord, AttachmentFunc exportAttachmentsFunc, IServiceAdapter serviceAdapter)
            : base(context, publisherInfo, settings, publishingRecord, exportAttachmentsFunc)
        {
            //clone Original Settings for Temporarily Save purpose, 
            //it will be use to backup settings back if user use Cancel button.
            OriginalSettings = solreVan.Core.Utilities.MappingUtils.Clone(GetSettings()) as PublisherSettingStorage;
            ServiceAdapter = serviceAdapter;

            // The adapter must be non-null, since its metadata is read here for the title.
            DisplayName = "Submit to " + serviceAdapter.GetMetadata().DisplayName;
        }

        #region Protected Properties

        /// <summary>
        /// Source of the independent fields, of dependent fields per parent value, and of the final
        /// Publish call.
        /// </summary>
        protected IServiceAdapter ServiceAdapter { get; private set; }

        #endregion

        #region Public Properties

        /// <summary>
        /// The getter is recomputed from the non-foundation count each time. Assigning any value
        /// only raises the change notification, so the assigned value itself is ignored.
        /// </summary>
        public bool CanManageFields
        {
            get { return NonFoundationFields.Count > 0; }
            set { NotifyOfPropertyChange(() => CanManageFields); }
        }

        public ObservableCollection<FieldViewModel> FoundationFields
        {
            get { return _foundationFields; }
            set
            {
                _foundationFields = value;
                NotifyOfPropertyChange(() => FoundationFields);
            }
        }

        /// <summary>
        /// The setter also raises CanManageFields, because that property is derived from this
        /// collection's count.
        /// </summary>
        public ObservableCollection<FieldViewModel> NonFoundationFields
        {
            get { return _nonFoundationFields; }
            set
            {
                _nonFoundationFields = value;
                NotifyOfPropertyChange(() => NonFoundationFields);
                NotifyOfPropertyChange(() => CanManageFields);
            }
        }

        public bool CanSubmit
        {
            get { return true; }
        }

        /// <summary>
        /// The banner appears only when a large icon URI is present; a null or empty URI hides it.
        /// </summary>
        public bool ShowBanner
        {
            get { return !string.IsNullOrEmpty(PublisherInfo.LargeIconUri); }
        }

        #endregion

        #region Overrided methods

        /// <summary>
        /// The size must be read before HideBehindModal shrinks the window; otherwise the later
        /// restore would bring back the shrunken size.
        /// </summary>
        protected override void OnViewAttached(object view, object context)
        {
            base.OnViewAttached(view, context);
            //save original size of the view
            _originalSize = new Size(View.Width, View.Height);
            //resize it to small window, looks like fancy progress indications :)
            WindowHelper.HideBehindModal(View);
        }

        /// <summary>
        /// Starts the metadata coroutine. Any failure goes to OnError, which closes the dialog
        /// because binding has not yet succeeded.
        /// </summary>
        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            Executor.Execute(GetMetadata(), OnError);
        }

        #endregion

        #region Main methods

        /// <summary>
        /// The iterator resumes only after each yielded action completes. That is why
        /// getMetadataAction.Output already holds the fetched fields when the binding action is
        /// built. The progress indicator shown first is hidden only in the binding step's Completed
        /// handler.
        /// </summary>
        private IEnumerable<IResult> GetMetadata()
        {
            //it will prevent users from doing any further action
            Context.ShowProgressIndicator(View, string.Format("Connecting to {0}...", PublisherInfo.DisplayName));

            var getMetadataAction = new ActionResult(CreateGetMetadataAction(), true);
            yield return getMetadataAction;

            // The cast relies on CreateGetMetadataAction's lambda returning the List<Field>
            // produced by ToList.
            var dataBindingAction = new ActionResult(CreateDataBindingAction((List<Field>)getMetadataAction.Output), false);
            // The indicator is hidden whether or not binding failed. If it did fail, the flag
            // stays false, so OnError will close the dialog.
            dataBindingAction.Completed += delegate(object sender, ResultCompletionEventArgs e)
                                         {
                                             if (e.Error == null)
                                             {
                                                 _bindingSuccessFully = true;
                                             }
                                             //allow users to do any further actions
                                             Context.HideProgressIndicator(View);

                                         };
            yield return dataBindingAction;

        }

        private Func<ResultExecutionContext, object> CreateGetMetadataAction()
        {
            // Sorting by DisplayOrder means the view models are later added to both collections in
            // display order.
            return context => ServiceAdapter.GetIndependentFields(PublisherSettings).OrderBy(f => f.DisplayOrder).ToList();
        }

        /// <summary>
        /// The field processing runs through Executor.OnUIThread because it adds to the
        /// ObservableCollections the view is bound to. The window is restored afterwards even when
        /// the list is empty, in which case both collections stay empty and CanManageFields stays
        /// false. The action's output is null and is not used.
        /// </summary>
        private Func<ResultExecutionContext, object> CreateDataBindingAction(List<Field> fields)
        {
            return context =>
            {
                Executor.OnUIThread(() =>
                                        {
                                            if (fields.Count > 0)
                                            {
                                                var settings = GetSettings();

                                                // A stored last value is reused only if it matches
                                                // exactly one accepted id; otherwise the server
                                                // value stays. When a stored value exists but is not
                                                // accepted, the pick-list fallback below is also
                                                // skipped, because it sits on the else branch.
                                                fields.ForEach(@field =>
                                                    {
                                                        //Filter all FieldViewModel by IsFoundationField = true
                                                        if (@field.IsFoundationField)
                                                        {
                                                            //for Project Fields, check to see it there is any stored values for Last Selected Project
                                                            if (settings.GetLastSelectedFoundationFieldAndValue(@field.Name) != null)
                                                            {
                                                                //assign the value that stored from the last screen to the Field Model.
                                                                var lastSelectedProject =
                                                                    settings.GetLastSelectedFoundationFieldAndValue(
                                                                        @field.Name);
                                                                //Verify that this saved project is still available in the server, if not it will set to default value. 
                                                                if (@field.AcceptedValues != null && @field.AcceptedValues.Count(x => x.Id == lastSelectedProject) ==1)
                                                                {
                                                                    @field.Value = @field.DefaultValue =
                                                                        settings
                                                                            .GetLastSelectedFoundationFieldAndValue(
                                                                                @field.Name);
                                                                }
                                                            }
                                                            else if (string.IsNullOrEmpty(@field.Value) &&
                                                                     @field.FieldType == FieldType.PickList &&
                                                                     @field.AcceptedValues != null &&
                                                                     @field.AcceptedValues.Count > 0)
                                                            {
                                                                // Example: with accepted values A and B, where B is
                                                                // flagged Selected, Value becomes B. With neither
                                                                // flagged, Value becomes A and A is flagged
                                                                // Selected. The flag matters because
                                                                // OnFieldPropertyChanged looks for an entry that is
                                                                // both Selected and equal to Value.
                                                                var selectedFirstValue = @field.AcceptedValues.FirstOrDefault(x => x.Selected);
                                                                if (selectedFirstValue != null)
                                                                {
                                                                    @field.Value = selectedFirstValue.Id;
                                                                }
                                                                else
                                                                {
                                                                    @field.Value = @field.AcceptedValues[0].Id;
                                                                    @field.AcceptedValues[0].Selected = true;
                                                                }
                                                            }
                                                            //Add FieldViewModel to FoundationFields
                                                            FoundationFields.Add(@field.ToViewModel());
                                                        }
                                                        else
                                                        {
                                                            //Add FieldViewModel to NonFoundationFields
                                                            NonFoundationFields.Add(@field.ToViewModel());
                                                        }
                                                    });

                                                //Check to see if first screen field contain dependents fields
                                                var firstFieldViewModel = GetFirstFieldThatHasDependentField();
                                                // Loading the first parent field's dependents also
                                                // starts the PopulateFields chain, whose last call
                                                // attaches the value-change handlers. Without this
                                                // call, later selections would not reload
                                                // dependents.
                                                if (firstFieldViewModel != null)
                                                {
                                                    ////auto populate dependent field
                                                    PopulateFields(firstFieldViewModel);
                                                }

                                                // Items were added with Add rather than through the
                                                // setter, so the count-based guard has to be
                                                // announced here by hand.
                                                NotifyOfPropertyChange(() => CanManageFields);
                                            }
                                        });
                //Show app window and resize to original size
                WindowHelper.ShowAfterHideBehindModal(View, _originalSize, WindowStyle.SingleBorderWindow, SizeToContent.Height);
                return null;
            };
        }

        /// <summary>
        /// Only fields that have dependents are subscribed, since only their value changes require
        /// reloading.
        /// </summary>
        private void AttachFieldValueChangeHandler(FieldViewModel fieldVm)
        {
            if (fieldVm.HasDependentFields)
            {
                fieldVm.PropertyChanged += OnFieldPropertyChanged;
            }
        }

        /// <summary>
        /// Reacts only to a property named "value", in any letter case, and only once binding has
        /// succeeded. The new Value must match an accepted entry that is also flagged Selected. For
        /// example, Value P2 with only P1 flagged does nothing. The reload then runs as two queued
        /// steps: show the indicator, then populate; the indicator is hidden when populate
        /// completes.
        /// </summary>
        private void OnFieldPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is FieldViewModel && e.PropertyName.ToLower() == "value")
            {
                var selectedFieldViewModel = sender as FieldViewModel;
                if (!_bindingSuccessFully || (!selectedFieldViewModel.HasDependentFields))
                {
                    return;
                }

                var selectedAcceptedValue = selectedFieldViewModel.AcceptedValues.FirstOrDefault(x => x.Selected && x.Id == selectedFieldViewModel.Value);

                if (selectedAcceptedValue == null)
                {
                    return;
                }

                var prepareForPopulateFields = new ActionResult(context =>
                {
                    Context.ShowProgressIndicator(View, "Loading metadata for [" + selectedAcceptedValue.Value + "]...");
                    return null;
                }, false);

                var populateFieldsAction = new ActionResult(context =>
                {
                    PopulateFields(selectedFieldViewModel);
                    return null;
                }, true);

                populateFieldsAction.Completed += (s, args) => Context.HideProgressIndicator(View);

                // The steps run in order. Failures go to OnError, which leaves the dialog open
                // because binding already succeeded.
                Executor.Execute(new[] { prepareForPopulateFields, populateFieldsAction },
                    OnError);
            }
        }

        /// <summary>
        /// Foundation fields are searched before non-foundation ones, and the first match in
        /// collection order wins. Null is returned when neither list has a field with dependents.
        /// </summary>
        private FieldViewModel GetFirstFieldThatHasDependentField()
        {
            var fieldViewModels = FoundationFields.Where(f => f.HasDependentFields);
            foreach (var fieldViewModel in fieldViewModels)
            {
                return fieldViewModel;
            }
            var fieldVM = NonFoundationFields.Where(f => f.HasDependentFields);
            foreach (var fieldViewModel in fieldVM)
            {
                return fieldViewModel;
            }
            return null;
        }

        /// <summary>
        /// For every field at or after fromDisplayOrder, in display order, stored settings are
        /// applied to that field's current dependents when settings exist for its present value. A
        /// dependent is matched by its name, its parent's name and its parent's value. This is the
        /// read side of StoreAllFieldSettings.
        /// </summary>
        private void ApplyFieldSettings(int fromDisplayOrder, List<FieldViewModel> allFields)
        {
            var settings = GetSettings();

            //Refresh Fields Setting to SCREEN
            var orderedFields = allFields.Where(f => f.DisplayOrder >= fromDisplayOrder).OrderBy(o => o.DisplayOrder);

            foreach (var @field in orderedFields)
            {
                if (@field.HasDependentFields && !string.IsNullOrEmpty(@field.Value)
                    && @field.DependentFieldNames != null
                    && @field.DependentFieldNames.ContainsKey(@field.Value)
                    && @field.DependentFieldNames[@field.Value].Length > 0
                    && settings.ContainsDependentFieldSettings(@field.Name, @field.Value))
                {
                    var fieldSettings = settings.GetDependentFieldSettingsForField(@field.Name, @field.Value);
                    foreach (var fieldSetting in fieldSettings)
                    {
                        // At most one view model may match. If two share name, parent name and
                        // parent value, SingleOrDefault throws.
                        var dependentFiledVm = allFields.SingleOrDefault(x => x.Name == fieldSetting.FieldName && x.ParentFieldName == field.Name && x.ParentFieldValue == field.Value);
                        if (dependentFiledVm != null)
                        {
                            dependentFiledVm.ShowInSubmissionScreen = fieldSetting.ShowInSubmissionScreen;

                            if (dependentFiledVm.AcceptedValues != null && dependentFiledVm.AcceptedValues.Count > 0)
                            {
                                // All flags are cleared first, so the stored selection replaces
                                // whatever was selected rather than adding to it.
                                dependentFiledVm.AcceptedValues.Each(a => a.Selected = false);

                                if (!string.IsNullOrEmpty(fieldSetting.DefaultValue))
                                {
                                    //  single value
                                    if ((dependentFiledVm.FieldType == FieldType.PickList) && (dependentFiledVm.IsDefaultValueEditable))
                                    {
                                        // If the stored id is no longer accepted, every entry
                                        // stays deselected and Value is left unchanged.
                                        var lastSelectedList = dependentFiledVm.AcceptedValues.SingleOrDefault(a => a.Id == fieldSetting.DefaultValue);
                                        if (lastSelectedList != null)
                                        {
                                            lastSelectedList.Selected = true;
                                            dependentFiledVm.Value = dependentFiledVm.DefaultValue = fieldSetting.DefaultValue;
                                        }
                                    }
                                    else
                                    {
                                        //multiselect
                                        string[] lastSelectedValues =
                                            fieldSetting.DefaultValue.Split(new[] { ',' });
                                        foreach (var lastSelectedValue in lastSelectedValues)
                                        {
                                            foreach (
                                                var accValueSelected in
                                                    dependentFiledVm.AcceptedValues.Where(x => x.Id == lastSelectedValue)
                                                )
                                            {
                                                accValueSelected.Selected = true;
                                            }
                                        }
                                    }

                                }
                                else
                                {
                                    //this means the value is 1) single choice which does not match 2) or multichoice select
                                    if (dependentFiledVm.FieldType == FieldType.PickList)
                                    {
                                        // An empty stored default on a pick list falls back to the
                                        // first entry, which becomes both the flag and the value.
                                        // Other list types are left with nothing selected.
                                        dependentFiledVm.AcceptedValues[0].Selected = true;
                                        dependentFiledVm.Value = dependentFiledVm.DefaultValue =
                                                                 dependentFiledVm.AcceptedValues[0].Id;
                                    }
                                }
                            }
                            else
                            {
                                //non listview 
                                dependentFiledVm.Value = dependentFiledVm.DefaultValue = fieldSetting.DefaultValue;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks all fields in display order. It records each foundation field's current value,
        /// then records one DependentFieldSetting for every dependent found under a parent's
        /// current value. The whole storage is then serialised back into PublisherSettings. It runs
        /// after a successful submit and after the field settings dialog closes with OK.
        /// </summary>
        private void StoreAllFieldSettings()
        {
            List<FieldViewModel> allFields = new List<FieldViewModel>();
            allFields.AddRange(FoundationFields);
            allFields.AddRange(NonFoundationFields);

            var settings = GetSettings();

            var orderedFields = allFields.OrderBy(x => x.DisplayOrder);
            foreach (var @field in orderedFields)
            {
                if (@field.IsFoundationField)
                {
                    //store SelectedValue in .config file
                    settings.StoreLastSelectedFoundationFieldAndValue(field.Name, field.Value);
                }
                if (@field.HasDependentFields && !string.IsNullOrEmpty(@field.Value)
                    && @field.DependentFieldNames != null
                    && @field.DependentFieldNames.ContainsKey(@field.Value))
                {
                    var dependentFieldNames = @field.DependentFieldNames[@field.Value];
                    foreach (var dependentFieldName in dependentFieldNames)
                    {
                        // Only dependents placed after their parent in display order, and tagged
                        // with that parent's name and current value, are recorded.
                        var dependentField =
                            allFields.SingleOrDefault(
                                x => x.Name == dependentFieldName && x.ParentFieldName == field.Name &&
                                     x.ParentFieldValue == field.Value && x.DisplayOrder > field.DisplayOrder);
                        if (dependentField != null)
                        {
                            string defaultValue = string.Empty;
                            // Multi-select defaults are saved as the selected ids joined by
                            // commas, for example "a,c". The result is empty when nothing is
                            // selected.
                            if (dependentField.FieldType == FieldType.MultiSelect && dependentField.AcceptedValues != null && dependentField.AcceptedValues.Count > 0)
                            {
                                if (dependentField.AcceptedValues.Count(x => x.Selected) > 0)
                                {
                                    defaultValue =
                                        string.Join(
                                            ",",
                                            dependentField.AcceptedValues.Where(x =>x.Selected).Select(x => x.Id).ToArray());
                                }
                            }
                            else
                            {
                                // For other types, foundation dependents save their live Value and
                                // non-foundation ones save DefaultValue. FieldSettings copies
                                // DefaultValue into Value before it calls this method.
                                defaultValue = dependentField.IsFoundationField ? dependentField.Value : dependentField.DefaultValue;
                            }
                            settings.StoreDependentFieldSettingForField(field.Name, field.Value, new DependentFieldSetting
                            {
                                FieldName = dependentField.Name,
                                ParentFieldName = field.Name,
                                ParentFieldValue = field.Value,
                                DefaultValue = defaultValue,
                                ShowInSubmissionScreen = dependentField.ShowInSubmissionScreen
                            });
                        }
                    }
                }
            }

            UpdateLatestSettings(settings);
        }

        /// <summary>
        /// Restores, for each foundation field, the value stored when the dialog opened. Fields
        /// with no original value keep whatever is stored now, and dependent field settings are not
        /// reverted.
        /// </summary>
        private void RevertLastSelectedFoundationFieldAndValue()
        {
            var settings = GetSettings();
            foreach (var field in FoundationFields.OrderBy(x => x.DisplayOrder))
            {
                var lastSelectedFoundationFieldAndValue = OriginalSettings.GetLastSelectedFoundationFieldAndValue(field.Name);
                if (lastSelectedFoundationFieldAndValue != null)
                {
                    settings.StoreLastSelectedFoundationFieldAndValue(field.Name, lastSelectedFoundationFieldAndValue);
                }
            }
            UpdateLatestSettings(settings);
        }

        /// <summary>
        /// Fetches the dependents for the selected field's current value and gives editable pick
        /// lists a valid value. It then rebuilds both collections: fields after the selected one
        /// that came from an earlier parent value are dropped, and the new dependents are added.
        /// Stored settings are applied, and the call repeats for the next later field that has a
        /// value and dependents. When dependentFields is null, nothing is rebuilt and no handlers
        /// are attached.
        /// </summary>
        private void PopulateFields(FieldViewModel selectedFieldViewModel)
        {
            if (selectedFieldViewModel == null)
            {
                return;
            }

            //get dependent field by value (selectedFieldViewModel.Value)
            var dependentFields = ServiceAdapter.GetDependentFields(PublisherSettings, selectedFieldViewModel.Name, selectedFieldViewModel.Value);

            if (dependentFields != null && dependentFields.Count > 0)
            {
                foreach (var field in dependentFields)
                {
                    if (field.IsEditable && field.FieldType == FieldType.PickList && field.AcceptedValues.Count > 0)
                    {
                        // A value that is not among the accepted ids falls back to the first entry
                        // flagged Selected, or else to the first entry, which is then flagged.
                        if (field.AcceptedValues.FirstOrDefault(x => x.Id == field.Value) == null)
                        {
                            //this means default value does not match
                            var selectedFieldVm = field.AcceptedValues.FirstOrDefault(x => x.Selected);
                            if (selectedFieldVm != null)
                            {
                                field.Value = field.DefaultValue = selectedFieldVm.Id;
                            }
                            else
                            {
                                field.AcceptedValues[0].Selected = true;
                                field.Value = field.DefaultValue = field.AcceptedValues[0].Id;
                            }
                        }
                    }
                }
            }

            //update dependent fields dependency in parent view model
            if (dependentFields != null)
            {
                // This records which dependents belong to this value. StoreAllFieldSettings and
                // ApplyFieldSettings later look them up by the parent's value.
                selectedFieldViewModel.DependentFieldNames[selectedFieldViewModel.Value] = dependentFields.Select(x => x.Name).ToArray();
            }

            //get all FieldViewModels from debug and clone it
            var newFoundationFields = new List<FieldViewModel>();
            FoundationFields.Each(x =>
            {
                // Example: with the selected field at DisplayOrder 3, a field at 5 whose parent is
                // set is dropped as a stale dependent. A top-level field at 7 and any field at 3
                // or below are kept.
                if (x.ParentFieldName == null || x.DisplayOrder <= selectedFieldViewModel.DisplayOrder)
                {
                    newFoundationFields.Add(solreVan.Core.Utilities.MappingUtils.Clone(x) as FieldViewModel);
                }
            });
            var newNonFoundationFields = new List<FieldViewModel>();
            NonFoundationFields.Each(x =>
            {
                if (x.ParentFieldName == null || x.DisplayOrder <= selectedFieldViewModel.DisplayOrder)
                {
                    newNonFoundationFields.Add(solreVan.Core.Utilities.MappingUtils.Clone(x) as FieldViewModel);
                }
            });

            //insert new list of dependent fields to cloned list
            if (dependentFields != null)
            {
                foreach (
                    var field in dependentFields.OrderBy(x => x.DisplayOrder))
                {
                    // Dependents whose DisplayOrder is not after the selected field are skipped,
                    // in either list.
                    if (field.IsFoundationField && field.DisplayOrder > selectedFieldViewModel.DisplayOrder)
                    {
                        var fieldVm = field.ToViewModel();
                        fieldVm.ParentFieldName = selectedFieldViewModel.Name;
                        fieldVm.ParentFieldValue = selectedFieldViewModel.Value;
                        newFoundationFields.Add(fieldVm);
                    }
                    else if (!field.IsFoundationField && field.DisplayOrder > selectedFieldViewModel.DisplayOrder)
                    {
                        var fieldVm = field.ToViewModel();
                        fieldVm.ParentFieldName = selectedFieldViewModel.Name;
                        fieldVm.ParentFieldValue = selectedFieldViewModel.Value;
                        newNonFoundationFields.Add(fieldVm);
                    }
                }
                  
                //seperate field after refresh
                var allFields = new List<FieldViewModel>();
                allFields.AddRange(newFoundationFields);
                allFields.AddRange(newNonFoundationFields);

                // Settings are applied only from the selected field onwards, so values on earlier
                // fields are not touched.
                ApplyFieldSettings(selectedFieldViewModel.DisplayOrder, allFields);

                // Assigning through the setters raises the change notifications, including
                // CanManageFields, on the UI thread.
                Executor.OnUIThread(() =>
                   {
                       FoundationFields = new ObservableCollection<FieldViewModel>(allFields.Where(x => x.IsFoundationField).OrderBy(y => y.DisplayOrder));
                       NonFoundationFields = new ObservableCollection<FieldViewModel>(allFields.Where(x => !x.IsFoundationField).OrderBy(y => y.DisplayOrder));
                   });

                // The search looks only past the selected field's DisplayOrder, so each recursive
                // call moves forward. The chain ends when no later field has both a value and
                // dependents.
                var nextFieldViewModel =
                    allFields.FirstOrDefault(
                        x =>
                        x.DisplayOrder > selectedFieldViewModel.DisplayOrder && !string.IsNullOrEmpty(x.Value) && x.HasDependentFields);
                if (nextFieldViewModel != null)
                {
                    //recursive populate fields
                    PopulateFields(nextFieldViewModel);
                }
                else
                {
                    //attach value changed handler of other FieldViewModels which has Dependent fields
                    foreach (var fieldVm in FoundationFields)
                    {
                        AttachFieldValueChangeHandler(fieldVm);
                    }
                    foreach (var fieldVm in NonFoundationFields)
                    {
                        AttachFieldValueChangeHandler(fieldVm);
                    }
                }
            }
        }

        /// <summary>
        /// The field values are collected when CreateSubmitDefectAction is called, before the
        /// publish runs. On success the settings are stored, the adapter's output becomes
        /// PublishingResult, and the dialog closes with true. On error the indicator is hidden, but
        /// settings are not stored and the dialog is not closed here.
        /// </summary>
        public override IEnumerable<IResult> SubmitDefectCoroutine()
        {
            //before do submit, make sure all app windows are hidden
            Context.ShowProgressIndicator(View, "Submitting defect...");

            var submitAction = new ActionResult(CreateSubmitDefectAction(), true);
            submitAction.Completed += (sender, e) =>
                                           {
                                               Context.HideProgressIndicator(View);
                                               if (e.Error == null)
                                               {
                                                   StoreAllFieldSettings();
                                                   // The cast requires the adapter's Publish to return
                                                   // a PublishingResult.
                                                   PublishingResult = (PublishingResult)submitAction.Output;
                                                   Executor.OnUIThread(() => TryClose(true));
                                               }
                                           };
            yield return submitAction;
        }

        /// <summary>
        /// Fields whose Value is null, empty or only whitespace are left out. This applies to
        /// multi-select fields too, even though their submitted ids come from the selection flags.
        /// Field names must be unique across both lists, because Dictionary.Add throws on a
        /// repeated key.
        /// </summary>
        private Func<ResultExecutionContext, object> CreateSubmitDefectAction()
        {
            //build field values dictionary
            var fieldsValues = new Dictionary<string, string[]>();
            foreach (var fieldVm in FoundationFields.Where(x=>!string.IsNullOrEmpty(x.Value) && !string.IsNullOrEmpty(x.Value.Trim())))
            {
                string[] selectedValue = GetSelectedValue(fieldVm);
                if (selectedValue != null && selectedValue.Length > 0)
                {
                    fieldsValues.Add(fieldVm.Name, selectedValue);
                }
            }

            foreach (var fieldVm in NonFoundationFields.Where(x=>x.ShowInSubmissionScreen && !string.IsNullOrEmpty(x.Value) && !string.IsNullOrEmpty(x.Value.Trim())))
            {
                string[] selectedValue = GetSelectedValue(fieldVm);
                if (selectedValue != null && selectedValue.Length > 0)
                {
                    fieldsValues.Add(fieldVm.Name, selectedValue);
                }
            }

            return context => ServiceAdapter.Publish(PublisherSettings, PublishingRecord, fieldsValues, Attachments);
        }

        /// <summary>
        /// A single value is wrapped in a one-element array. A multi-select field yields the ids of
        /// its selected entries; for A, B and C with B and C flagged, that is ["B","C"]. An empty
        /// array is possible, and callers then skip the field.
        /// </summary>
        private string[] GetSelectedValue(FieldViewModel fieldVm)
        {
            string[] result;
            if (fieldVm.FieldType != FieldType.MultiSelect)
            {
                result = new[]{fieldVm.Value};
            }
            else
            {
                result = fieldVm.AcceptedValues.Where(x => x.Selected).Select(x => x.Id).ToArray();
            }
            return result;
        }

        /// <summary>
        /// Called from view (is binded to MenuItem, see BasicPublishingView.cs)
        /// It Display ManageFieldsViewModel (Field Settings Screen) and update settings after use click on OK button
        /// </summary>
        public void FieldSettings()
        {
            try
            {
                // The dialog edits clones, so closing it without OK leaves the live fields
                // untouched.
                var viewModel = new ManageFieldsViewModel {DisplayName = PublisherInfo.DisplayName + " - Fields"};

                NonFoundationFields.Each(field => viewModel.Fields.Add(solreVan.Core.Utilities.MappingUtils.Clone(field) as FieldViewModel));

                var result = Context.ShowDialog(viewModel);
                if (result.HasValue && result.Value)
                {
                    ObservableCollection<FieldViewModel> newFields = new ObservableCollection<FieldViewModel>();
                    viewModel.Fields.ToList().ForEach(fieldVm =>
                        {
                            // Each value is reset to its default before copying, so the screen
                            // shows the defaults just chosen and StoreAllFieldSettings saves them.
                            fieldVm.Value = fieldVm.DefaultValue;
                            newFields.Add(solreVan.Core.Utilities.MappingUtils.Clone(fieldVm) as FieldViewModel);
                        });

                    NonFoundationFields = newFields;

                    StoreAllFieldSettings();
                }

            }
            catch (Exception ex)
            {
                // Errors are shown through Context.Error rather than OnError, so the submission
                // dialog stays open.
                Context.Error(ex.Message);
            }
        }

        #endregion

        #region Settings Related

        protected PublisherSettingStorage OriginalSettings { get; set; }

        /// <summary>
        /// Deserialises the stored settings for the current ConnectionName on every call. A new
        /// empty storage is used when the key is missing or the XML cannot be read. The result is
        /// immediately written back through UpdateLatestSettings. Because each call returns a fresh
        /// object, callers must pass their changes to UpdateLatestSettings for them to persist.
        /// </summary>
        protected PublisherSettingStorage GetSettings()
        {
            PublisherSettingStorage result = null;
            if (PublisherSettings.AdditionalSettingsValues == null)
            {
                PublisherSettings.AdditionalSettingsValues = new Dictionary<string, string>();
            }
            // The conditions short-circuit in order, so the indexer is reached only after
            // ContainsKey has confirmed the key.
            if (PublisherSettings.AdditionalSettingsValues.Keys.Count == 0 ||
                (!PublisherSettings.AdditionalSettingsValues.ContainsKey(
                     PublisherSettings.ConnectionName)) ||
                (!PublisherSettings.AdditionalSettingsValues[PublisherSettings.ConnectionName].TryToObject(out result)))
            {
                Logger.Debug("Not found settings for publisher [" + PublisherInfo.DisplayName + "]. Create a new one.");
                result = new PublisherSettingStorage();
            }
            UpdateLatestSettings(result);
            return result;
        }

        /// <summary>
        /// Stamps the assembly version and overwrites the XML stored under the current
        /// ConnectionName. Passing null throws.
        /// </summary>
        protected void UpdateLatestSettings(PublisherSettingStorage settings)
        {
            if (settings == null) throw new ArgumentNullException("settings");
            settings.Version = AssemblyUtils.Version;
            // The indexer assumes AdditionalSettingsValues is non-null; GetSettings creates it.
            PublisherSettings.AdditionalSettingsValues[PublisherSettings.ConnectionName] = settings.ToXml();
        }

        #endregion

        #region Default methods

        /// <summary>
        /// The stored foundation values are reverted before the base cancel runs.
        /// </summary>
        public override void Cancel()
        {
            RevertLastSelectedFoundationFieldAndValue();
            base.Cancel();
        }

        /// <summary>
        /// The error is shown on the UI thread. The dialog is closed with false only while binding
        /// has not succeeded, so a failed metadata load ends the dialog and later errors leave it
        /// open.
        /// </summary>
        public override void OnError(Exception exception)
        {
            //show message box to user
            Executor.OnUIThread(() =>
                                    {
                                        base.OnError(exception);//pop-up pop window
                                        if (!_bindingSuccessFully)
                                        {
                                            TryClose(false);
                                        }
                                    });
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        #endregion
    }
}
