namespace solreVan.Publishing.Jira.ViewModels
{
  using System.Collections.ObjectModel;
  using System.Linq;

  using Caliburn.PresentationFramework;
  using solreVan.Core;
  using solreVan.Publishing.Jira.Models;

  /// <summary>
  /// View model for issue type
  /// </summary>
  internal class IssueTypeViewModel : PropertyChangedBase
  {
    private string id;
    private string name;
    private string environmentInfo;
    private ObservableCollection<FieldViewModel> fields = new ObservableCollection<FieldViewModel>();
    private Collection<NameIDValue> availableIssueTypes;
    private Collection<NameIDValue> priorities;
    private Collection<NameIDValue> availableVersions;
    private Collection<NameIDValue> availableComponents;

    /// <summary>
    /// ID of issue type.
    /// </summary>
    public string ID
    {
      get
      {
        return this.id;
      }

      set
      {
        this.id = value;
      }
    }

    /// <summary>
    /// Name of issue type.
    /// </summary>
    public string Name
    {
      get
      {
        return this.name;
      }

      set
      {
        this.name = value;
      }
    }

    /// <summary>
    /// Information about user's environment (OS, Hardware e.t.c.).
    /// </summary>
    public string EnvironmentInfo
    {
      get
      {
        return this.environmentInfo;
      }

      set
      {
        this.environmentInfo = value;
      }
    }

    /// <summary>
    /// Gets or sets available issue types.
    /// </summary>
    public Collection<NameIDValue> AvailableIssueTypes
    {
      get
      {
        return this.availableIssueTypes;
      }

      set
      {
        this.availableIssueTypes = value;
      }
    }

    /// <summary>
    /// Possible values of priority.
    /// </summary>
    public Collection<NameIDValue> Priorities
    {
      get
      {
        return this.priorities;
      }

      set
      {
        this.priorities = value;
      }
    }

    /// <summary>
    /// Possible versions for issue.
    /// </summary>
    public Collection<NameIDValue> AvailableVersions
    {
      get
      {
        return this.availableVersions;
      }

      set
      {
        this.availableVersions = value;
      }
    }

    /// <summary>
    /// Possible components for issue.
    /// </summary>
    public Collection<NameIDValue> AvailableComponents
    {
      get
      {
        return this.availableComponents;
      }

      set
      {
        this.availableComponents = value;
      }
    }

    /// <summary>
    /// Gets or sets fields of issue type.
    /// </summary>
    public ObservableCollection<FieldViewModel> Fields
    {
      get
      {
        return this.fields;
      }

      set
      {
        if (this.fields != value)
        {
          this.fields = value;
          this.NotifyOfPropertyChange(() => this.Fields);
        }
      }
    }

    /// <summary>
    /// Use model to copy data to a view model.
    /// </summary>
    /// <param name="model">Model to copy from.</param>
    public void CopyFromModel(IssueType model)
    {
      // These lists are shared with the model by reference. Their setters raise no change
      // notification, so a view already bound to them does not see the new lists.
      // AvailableIssueTypes is not touched here.
      this.ID = model.ID;
      this.Name = model.Name;
      this.Priorities = model.Priorities;
      this.AvailableComponents = model.AvailableComponents;
      this.AvailableVersions = model.AvailableVersions;

      var fields = new Collection<FieldViewModel>();

      foreach (var field in model.Fields)
      {
        var fvm = FieldViewModel.CopyFromModel(field);
        // EnvironmentInfo must be set before this call. It is prepended to this one field's value
        // and replaces any accepted-value match made above. A null on either side adds nothing,
        // e.g. "Windows 7 x64\n" + "steps" gives "Windows 7 x64\nsteps".
        if (field.FieldId == global::A.HO.A(835))
        {
          fvm.Value = this.EnvironmentInfo + field.Value;
        }
        fields.Add(fvm);
      }

      // Fields are collected first and swapped in as one new collection, so the view sees a single
      // Fields change rather than one per item.
      this.Fields = new ObservableCollection<FieldViewModel>(fields);
    }

    /// <summary>
    /// Builds a new IssueType that shares the option lists with this view model. EnvironmentInfo is
    /// not written back and stays only inside that field's value.
    /// </summary>
    public IssueType ToModel()
    {
      var model = new IssueType();
      model.ID = this.ID;
      model.Name = this.Name;
      model.Priorities = this.Priorities;
      model.AvailableComponents = this.AvailableComponents;
      model.AvailableVersions = this.AvailableVersions;

      model.Fields = new Collection<Field>(this.Fields.Select(fvm => fvm.ToModel()).ToList());

      return model;
    }
  }
}
