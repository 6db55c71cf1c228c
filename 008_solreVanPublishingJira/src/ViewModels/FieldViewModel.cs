namespace solreVan.Publishing.Jira.ViewModels
{
  using System;
  using System.Collections.ObjectModel;
  using System.Linq;
  using System.Runtime.CompilerServices;

  using Caliburn.PresentationFramework;
  using Microsoft.CSharp.RuntimeBinder;
  using solreVan.Publishing.Jira.Models;

  /// <summary>
  /// View model for field value.
  /// </summary>
  internal class FieldViewModel : PropertyChangedBase
  {
    private FieldType type;
    private string fieldId;
    private string fieldName;
    private bool isShowed;
    private bool isRequired;
    private bool isCustomField;
    private object value;
    private Collection<NameIDValue> acceptedValues;

    /// <summary>
    /// Type of field.
    /// </summary>
    public FieldType Type
    {
      get
      {
        return this.type;
      }

      set
      {
        if (this.type != value)
        {
          this.type = value;
          this.NotifyOfPropertyChange(() => this.Type);
        }
      }
    }

    /// <summary>
    /// Id of the field
    /// </summary>
    public string FieldId
    {
      get
      {
        return this.fieldId;
      }

      set
      {
        if (this.fieldId != value)
        {
          this.fieldId = value;
          this.NotifyOfPropertyChange(() => this.FieldId);
        }
      }
    }

    /// <summary>
    /// Name of the field
    /// </summary>
    public string FieldName
    {
      get
      {
        return this.fieldName;
      }

      set
      {
        if (this.fieldName != value)
        {
          this.fieldName = value;
          this.NotifyOfPropertyChange(() => this.FieldName);
        }
      }
    }

    /// <summary>
    /// Whether field should be shown.
    /// </summary>
    public bool IsShowed
    {
      get
      {
        return this.isShowed;
      }

      set
      {
        if (this.isShowed != value)
        {
          this.isShowed = value;
          this.NotifyOfPropertyChange(() => this.IsShowed);
        }
      }
    }

    /// <summary>
    /// Whether field is required.
    /// </summary>
    public bool IsRequired
    {
      get
      {
        return this.isRequired;
      }

      set
      {
        if (this.isRequired != value)
        {
          this.isRequired = value;
          this.NotifyOfPropertyChange(() => this.IsRequired);
        }
      }
    }

    /// <summary>
    /// Whether field is custom field.
    /// </summary>
    public bool IsCustomField
    {
      get
      {
        return this.isCustomField;
      }

      set
      {
        if (this.isCustomField != value)
        {
          this.isCustomField = value;
          this.NotifyOfPropertyChange(() => this.IsCustomField);
        }
      }
    }

    /// <summary>
    /// Value of the field.
    /// </summary>
    public object Value
    {
      get
      {
        return this.value;
      }

      set
      {
        // Object comparison here is by reference, so an equal string in a new instance, or a newly
        // boxed number, still counts as a change and notifies.
        if (this.value != value)
        {
          this.value = value;
          this.NotifyOfPropertyChange(() => this.Value);
        }
      }
    }

    /// <summary>
    /// The setter raises no change notification, so a replaced list reaches a bound view only if it
    /// is set before binding. The collection is shared with the model, not copied.
    /// </summary>
    public Collection<NameIDValue> AcceptedValues
    {
      get
      {
        return this.acceptedValues;
      }

      set
      {
        this.acceptedValues = value;
      }
    }

    /// <summary>
    /// Returns field view model using given model.
    /// </summary>
    /// <param name="model">Field model.</param>
    /// <returns>Field view model.</returns>
    public static FieldViewModel CopyFromModel(Field model)
    {
      // When the model has accepted values and a non-null value, Value becomes the accepted entry
      // whose ID matches a member read from the model value. If no entry matches, Value is null.
      // With no accepted values, or a null value, the model value passes through unchanged.
      return new FieldViewModel()
      {
        Type = model.Type,
        FieldId = model.FieldId,
        FieldName = model.FieldName,
        IsShowed = model.IsShowed,
        IsRequired = model.IsRequired,
        IsCustomField = model.IsCustomField,
        AcceptedValues = model.AcceptedValues,
        Value = model.AcceptedValues != null && model.AcceptedValues.Count > 0 && model.Value != null ?
          model.AcceptedValues.FirstOrDefault(v => v.ID == GetMemberValue(model.Value, global::A.HO.A(327))) : model.Value
      };
    }

    /// <summary>
    /// Copies data from view model to model.
    /// </summary>
    /// <returns>Copied model.</returns>
    public Field ToModel()
    {
      // Builds a new Field but shares Value and AcceptedValues by reference. For a field mapped in
      // CopyFromModel, this returns the matching accepted entry, not the original model value.
      return new Field()
      {
        Type = this.Type,
        FieldId = this.FieldId,
        FieldName = this.FieldName,
        IsShowed = this.IsShowed,
        IsRequired = this.IsRequired,
        IsCustomField = this.IsCustomField,
        Value = this.Value,
        AcceptedValues = this.AcceptedValues
      };
    }

    /// <summary>
    /// Reads a member of the given object, bound at run time.
    /// </summary>
    /// <param name="target">Object to read from.</param>
    /// <param name="memberName">Name of the member.</param>
    /// <returns>Value of the member.</returns>
    private static dynamic GetMemberValue(object target, string memberName)
    {
      // The member is resolved at run time on the actual type of target, with access checked as if
      // from FieldViewModel. A target without that member, or a null target, throws
      // RuntimeBinderException.
      var binder = Binder.GetMember(
        CSharpBinderFlags.None,
        memberName,
        typeof(FieldViewModel),
        new[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) });
      var site = CallSite<Func<CallSite, object, object>>.Create(binder);
      return site.Target(site, target);
    }
  }
}
