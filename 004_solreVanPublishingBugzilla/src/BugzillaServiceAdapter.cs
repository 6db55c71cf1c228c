/*
 * Connects the publishing framework to a bug-tracking web service. It fetches a field
 * configuration as JSON, turns it into selectable fields, and posts a new bug plus its file
 * attachments. GetDependentFields needs GetIndependentFields to have run first: that call stores
 * the settings, clears the metadata cache and seeds the working field list with the product field.
 * GetDependentFields then adds the component, version, found-in, build-number and extra custom
 * fields for the chosen product. Publish reuses that working list to turn chosen ids into the
 * values sent, building XML that Json.NET converts into the JSON body, and web failures are
 * funnelled through InterpretException into PublishingException messages.
 */
namespace solreVan.Publishing.Bugzilla
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel.Composition;
  using System.IO;
  using System.Linq;
  using System.Net;
  using System.Text;
  using System.Web;
  using System.Xml.Linq;

  using Newtonsoft.Json;
  using Newtonsoft.Json.Linq;

  using solreVan.Core.Utilities;
  using solreVan.Publishing.Contracts;
  using solreVan.Publishing.Contracts.Adapter;
  using solreVan.Publishing.Generic;

  /// <summary>
  /// Exported through MEF as an IServiceAdapter, so composition can supply it wherever that
  /// contract is imported.
  /// </summary>
  [Export(typeof(IServiceAdapter))]
  public class BugzillaServiceAdapter : IServiceAdapter
  {
    #region Fields

    /// <summary>
    /// Settings from the last GetIndependentFields or GetDependentFields call. FieldsMetadata reads
    /// the URL, credentials and timeout from here when it fetches, so this must be set before the
    /// first metadata access.
    /// </summary>
    private PublisherSettings settings;
    /// <summary>
    /// Cache of the parsed configuration response. Null means the next FieldsMetadata access
    /// fetches it again, which GetIndependentFields forces by clearing it.
    /// </summary>
    private Dictionary<string, object> fieldsMetadata;
    /// <summary>
    /// Fields whose types and accepted values Publish and MapTheType consult. After
    /// GetIndependentFields it holds just the product field; after a successful GetDependentFields
    /// it holds the product field plus its child fields. It stays null until GetIndependentFields
    /// runs.
    /// </summary>
    private List<Field> fieldsWithAcceptedValueArray;

    /// <summary>
    /// Field names that GetChildFields leaves out of the extra custom fields it reads from the
    /// general field map.
    /// </summary>
    private IList<string> _userDefinedFields = new List<string>
    {
      "error_occured_time",
      "error_occured_date",
      BugzillaMetadata.ProductFieldName,
      "buginfo",
      "number_of_times_error_occurred",
      "status",
      "resolution",
      "version",
      "platform",
      "op_sys",
      "short_desc",
      "component",
      "bug_severity",
      "priority",
      BugzillaMetadata.CategoryIdFieldName,
      "cf_found_in_build_number",
      "cf_found_in",
      "keywords"
    };

    /// <summary>
    /// Extra fields whose names appear here are marked ShowInSubmissionScreen in GetChildFields.
    /// </summary>
    private List<string> _dependentFields = new List<string> { BugzillaMetadata.ProductFieldName, BugzillaMetadata.VersionFieldName };

    #endregion

    #region Properties
    /// <summary>
    /// Fetches and parses the configuration on first access. Its top-level keys hold the product
    /// map and the general field map under FieldsKey. A failed fetch throws before the assignment
    /// and leaves the cache null, so the next access retries.
    /// </summary>
    public Dictionary<string, object> FieldsMetadata
    {
      get
      {
        if (this.fieldsMetadata == null)
        {
          this.fieldsMetadata = JsonConvert.DeserializeObject<Dictionary<string, object>>(GetFieldsMetadataResponse());
        }

        return this.fieldsMetadata;
      }
    }

    /// <summary>
    /// A single wildcard entry, declaring every attachment format as accepted.
    /// </summary>
    public string[] SupportedAttachmentFormats
    {
      get
      {
        return new[] { "*" };
      }
    }

    #endregion

    #region IServiceAdapter methods

    /// <summary>
    /// Returns the metadata associated with a publisher.
    /// </summary>
    /// <returns>
    /// A PublisherInfo objects containing publisher's metadata.
    /// </returns>
    public PublisherInfo GetMetadata()
    {
      // Returns fixed display names and resource paths only; nothing is fetched from the service.
      var publisherInfo = new PublisherInfo();
      publisherInfo.DisplayName = "Bugzilla";
      publisherInfo.SmallIconUri = "resources/HarmonyPublisher.png";
      publisherInfo.LargeIconUri = "resources/HarmonyPublisher_Large.png";
      publisherInfo.HelpUrl = "Help/Version3/Portland/Portland3WorkingWithPublisherConfigurationsBuildfor_jp.html?q=Bugzilla";
      return publisherInfo;
    }

    /// <summary>
    /// Gets the independent fields from the service.
    /// </summary>
    /// <param name="settings">The settings.</param>
    /// <returns>
    /// A list of fields
    /// </returns>
    public List<Field> GetIndependentFields(PublisherSettings settings)
    {
      this.settings = settings;
      // Dropping the cache makes the product list come from the newly stored settings rather than
      // from a response fetched under earlier ones.
      this.fieldsMetadata = null;

      var fields = new List<Field>();

      Field productField = GetProductsField();
      fields.Add(productField);

      // Copies into a new list so that the returned list and the adapter's working list change
      // independently; GetDependentFields later clears and refills this one.
      this.fieldsWithAcceptedValueArray = new List<Field>(fields.ToArray());

      return fields;
    }

    /// <summary>
    /// Gets the dependent fields from the service.
    /// </summary>
    /// <param name="settings">The settings.</param>
    /// <param name="parentFieldName">Name of the parent field.</param>
    /// <param name="parentFieldValue">The parent field value.</param>
    /// <returns>
    /// A list of dependent fields.
    /// </returns>
    public List<Field> GetDependentFields(PublisherSettings settings, string parentFieldName, string parentFieldValue)
    {
      // Only the settings are updated; the metadata cached by GetIndependentFields is reused, not
      // refetched.
      this.settings = settings;

      List<Field> dependentFields = new List<Field>();

      // Looks up the product field whatever parentFieldName says. This throws if
      // GetIndependentFields never ran or left no product field in the list.
      Field fParent = this.fieldsWithAcceptedValueArray.First(f => f.Name == BugzillaMetadata.ProductFieldName);
      // parentFieldValue is matched against the product's category id, not its name. For an
      // unknown id an empty list is returned and the working list is left unchanged.
      AcceptedValue parentSelectedValue = fParent.AcceptedValues.FirstOrDefault(v => v.Id == parentFieldValue);

      if (parentSelectedValue == null)
      {
        return new List<Field>();
      }

      // Children are built from the product name (Value), because the version and component
      // lookups key the metadata by name.
      List<Field> childFields = GetChildFields(parentSelectedValue);
      dependentFields.AddRange(childFields);

      //set fieldsWithAcceptedValueArray
      this.fieldsWithAcceptedValueArray.Clear();
      this.fieldsWithAcceptedValueArray.Add(fParent);
      this.fieldsWithAcceptedValueArray.AddRange(childFields);

      return dependentFields;
    }

    /// <summary>
    /// Verifies the settings.
    /// </summary>
    /// <param name="settings">The settings.</param>
    /// <returns>
    /// The verification result.
    /// </returns>
    public VerificationResult Verify(PublisherSettings settings)
    {
      // Any login failure surfaces as a PublishingException thrown from here. Reaching the next
      // step means the login response held a token, and an empty result is returned.
      this.VerifyLogin(settings);

      var result = new VerificationResult();
      return result;
    }

    /// <summary>
    /// Publishes the record.
    /// </summary>
    /// <param name="settings">The settings.</param>
    /// <param name="record">The record.</param>
    /// <param name="fieldsValues">Values of the fields to be submitted.</param>
    /// <param name="attachments">Attachments to be submitted.</param>
    /// <returns>
    /// The publishing result.
    /// </returns>
    public PublishingResult Publish(
      PublisherSettings settings,
      PublishingRecord record,
      IDictionary<string, string[]> fieldsValues,
      List<Attachment> attachments)
    {
      try
      {
        // A fresh instance has no fields yet, and they map the chosen ids to the values sent.
        if (this.fieldsWithAcceptedValueArray == null)
        {
          this.GetIndependentFields(settings);
          // The product id is read from the first value under the product key. A missing key
          // throws, and the outer catch wraps that through InterpretException.
          this.GetDependentFields(settings, BugzillaMetadata.ProductFieldName, fieldsValues[BugzillaMetadata.ProductFieldName][0]);
        }

        // The username is trimmed and both credentials are URL-encoded before being placed into
        // BugUrl. The password itself is not trimmed, so surrounding spaces stay part of it.
        string loginUrl = String.Format(
            BugzillaMetadata.BugUrl,
            settings.Url.Trim(),
            HttpUtility.UrlEncode(settings.UserName.Trim()),
            HttpUtility.UrlEncode(settings.Password));

        // Turns the record's heading and note markers into h1./h2. text headings, drops
        // level-three markers and turns newline markers into CRLF, so the description reads as
        // plain text.
        string summary = record.Summary.Replace(Markers.Heading1, "h1. ")
            .Replace(Markers.Heading2, "h2. ")
            .Replace(Markers.Heading3, string.Empty)
            .Replace(Markers.Note, "h1. Notes\r\n")
            .Replace(Markers.NewLine, "\r\n");

        // Swaps en dashes, bullets, right single quotes and no-break spaces for their ASCII
        // counterparts.
        summary = summary
            .Replace(@"–", @"-")
            .Replace('•', '*')
            .Replace('’', '\'')
            .Replace('\u00A0', ' ');

        // The embedded attachment links get the same marker conversion and are appended, so the
        // summary ends with them. They do not get the punctuation swaps above.
        summary = summary += AttachmentUtils.ToEmbeddedLinks(attachments, false)
            .Replace(Markers.Heading1, "h1. ")
            .Replace(Markers.Heading2, "h2. ")
            .Replace(Markers.Heading3, string.Empty)
            .Replace(Markers.Note, "h1. Notes\r\n")
            .Replace(Markers.NewLine, "\r\n");

        // The xsi namespace is declared on the root so that long_desc can carry
        // xsi:space="preserve". The record title always goes out as short_desc.
        XNamespace xsi = "http://www.w3.org/2001/XMLSchema-instance";

        XElement bug = new XElement("bug"
            ,new XAttribute(XNamespace.Xmlns + "xsi", xsi)
            ,new XElement("short_desc", record.Title)
            );

        // Every non-empty value array becomes one or more child elements named after its key.
        // MapTheType only knows fields in the working list, so other keys fall to the last branch
        // and send their first value unchanged.
        foreach (var field in fieldsValues)
        {
          if (field.Value != null && field.Value.Length > 0)
          {
            FieldType ftype = this.MapTheType(field.Key);

            if (ftype == FieldType.Number || ftype == FieldType.Text)
            {
              // Cleans the first value in place, which also changes the array inside the caller's
              // dictionary.
              field.Value[0] = field.Value[0].Replace(@"–", @"-").Replace('•', '*').Replace('’', '\'').Replace('\u00A0', ' ');
            }

            if (ftype == FieldType.Enum)
            {
              // Enum ids are swapped for display values; for example, a product id of "12" becomes
              // the product name it was listed under. An id absent from the stored accepted values
              // throws InvalidOperationException.
              string strValue = this.fieldsWithAcceptedValueArray.First(fl => fl.Name == field.Key).AcceptedValues.First(av => av.Id == field.Value[0]).Value;
              bug.Add(new XElement(field.Key, strValue));
            }
            else if (ftype == FieldType.MultiSelect)
            {
              // Each selected value becomes its own element with the same name. Json.NET writes
              // repeated sibling names as a JSON array, so two choices give an array and one
              // choice gives a plain string.
              foreach (string v in field.Value)
              {
                bug.Add(new XElement(field.Key, v));
              }
            }
            else if (ftype == FieldType.Date)
            {
              if (!string.IsNullOrEmpty(field.Value[0]))
              {
                // Parses with the current culture and writes year-month-day without zero padding,
                // so month 3 and day 7 give "-3-7" after the year. A parse failure throws
                // FormatException, which InterpretException wraps with its own message.
                DateTime dt = DateTime.Parse(field.Value[0]);
                string strDate = string.Format("{0}-{1}-{2}", dt.Year, dt.Month, dt.Day);
                bug.Add(new XElement(field.Key, strDate));
                continue;
              }

              // An empty date value is sent as an empty element.
              bug.Add(new XElement(field.Key, field.Value[0]));
            }
            else 
            {
              bug.Add(new XElement(field.Key, field.Value[0]));
            }
          }
        }
        // The converted summary goes last, nested as thetext inside long_desc with space
        // preservation.
        bug.Add(new XElement("long_desc", new XAttribute(xsi + "space", "preserve"), new XElement("thetext",summary)));
        var doc = new XDocument(bug);
        string responseHeader = "";
        // Passing true omits the root "bug" wrapper, so the JSON object holds the bug's children
        // directly, with attributes as "@"-prefixed properties.
        var jsonParams = JsonConvert.SerializeXNode(doc, Newtonsoft.Json.Formatting.Indented, true);

        try
        {
          // The created bug's location is taken from the Location header. Any failure here is
          // reported with the verification error message.
          responseHeader = GetResponseHeader(loginUrl, jsonParams, settings.TimeoutInMillis);
        }
        catch (Exception ex)
        {
          string errMsg = BugzillaMetadata.PublisherVerifyErrorMessage;
          throw new PublishingException(errMsg, ex);
        }

        var result = new PublishingResult();

        // The record id is the text after the last "id=", so a header ending in "id=57" gives
        // "57". If "id=" is absent, LastIndexOf gives -1, the start becomes 2, and the id is the
        // header minus its first two characters. An empty header throws
        // ArgumentOutOfRangeException.
        int idIndex = responseHeader.LastIndexOf("id=") + 3;
        result.RecordId = responseHeader.Substring(idIndex, responseHeader.Length - idIndex);

        // Attachments flagged AttachAsLink are skipped here. Each other one is uploaded with its
        // own POST to the new bug's attachment endpoint, in list order, and a failure stops the
        // rest.
        foreach (Attachment attachment in attachments.Where(a => !a.AttachAsLink))
        {
          string path = attachment.Location;
          byte[] content = attachment.Content;
          // settings.Url fills {0}, which only RestUrl can hold; the bug id, username and password
          // take {1} to {3}.
          loginUrl = String.Format(
            BugzillaMetadata.RestUrl + "/bug/{1}/attachment?login={2}&password={3}"
            , settings.Url.Trim(), result.RecordId, HttpUtility.UrlEncode(settings.UserName.Trim()), HttpUtility.UrlEncode(settings.Password));
          // The MIME type comes from the file path, not from the content.
          string headerValue = NetUtils.GetMimeType(path);
          // File bytes travel Base64-encoded inside the JSON body, with the record title as the
          // description.
          var xAttachment =
            new XDocument(
              new XElement("bug",
              new XElement("attachments", "true"),
              new XElement("data", Convert.ToBase64String(content)),
              new XElement("description", record.Title),
              new XElement("file_name", Path.GetFileName(path)),
              new XElement("content_type", headerValue),
              new XElement("is_patch", "false"),
              new XElement("is_private", "false")));

          // Compact output with the root omitted, as for the bug itself. The Location header
          // returned for each attachment is ignored.
          jsonParams = JsonConvert.SerializeXNode(xAttachment, Newtonsoft.Json.Formatting.None, true);
          GetResponseHeader(loginUrl, jsonParams, settings.TimeoutInMillis);
        }

        return result;
      }

      catch (OutOfMemoryException oe)
      {
        // Out-of-memory errors get a dedicated message. Everything else goes through
        // InterpretException, which rethrows an existing PublishingException as it is.
        throw new PublishingException(BugzillaMetadata.OutOfMemory, oe);
      }
      catch (Exception ex)
      {
        throw this.InterpretException(ex);
      }
    }

    #endregion

    /// <summary>
    /// Logs in with a GET to LoginUrl and treats a response carrying the token key as success; the
    /// token value itself is not kept.
    /// </summary>
    private void VerifyLogin(PublisherSettings settings)
    {
      string loginUrl = string.Format(
            BugzillaMetadata.LoginUrl,
            settings.Url.Trim(),
            HttpUtility.UrlEncode(settings.UserName.Trim()),
            HttpUtility.UrlEncode(settings.Password));

      var loginRequest = NetUtils.CreateHttpWebRequest(new Uri(loginUrl), WebRequestMethods.Http.Get, "application/json", "application/json", settings.TimeoutInMillis);

      string loginResponse = string.Empty;
      try
      {
        // Any failure while getting the response maps to the verification message.
        loginResponse = NetUtils.GetStringResponse(loginRequest);
      }
      catch (Exception ex)
      {
        string errMsg = BugzillaMetadata.PublisherVerifyErrorMessage;
        throw new PublishingException(errMsg, ex);
      }

      try
      {
        // A body that is not a JSON object, is null, or lacks the token key throws here and is
        // reported with the service URL message.
        var token = JsonConvert.DeserializeObject<Dictionary<string, object>>(loginResponse)[BugzillaMetadata.Token];
      }
      catch (Exception ex)
      {
        throw new PublishingException(BugzillaMetadata.ServiceUrlErrorMessage, ex);
      }
    }

    /// <summary>
    /// Gets the fields metadata.
    /// </summary>
    /// <returns></returns>
    private string GetFieldsMetadataResponse()
    {
      // Fetches the raw configuration JSON with the stored settings. Any failure is converted by
      // InterpretException, so callers of FieldsMetadata see a PublishingException.
      try
      {
        string url = String.Format(
          BugzillaMetadata.BuildConfigUrl,
          this.settings.Url.Trim(),
          HttpUtility.UrlEncode(this.settings.UserName.Trim()),
          HttpUtility.UrlEncode(this.settings.Password));
        var request = NetUtils.CreateHttpWebRequest(new Uri(url), WebRequestMethods.Http.Get, "application/json", "application/json", this.settings.TimeoutInMillis);
        return NetUtils.GetStringResponse(request);
      }
      catch (Exception ex)
      {
        throw this.InterpretException(ex);
      }
    }


    /// <summary>
    /// Gets the products metadata.
    /// </summary>
    /// <returns></returns>
    private Field GetProductsField()
    {
      // The product map is keyed by product name, and each entry holds the category id used as the
      // accepted value's Id. An entry named "Tools" with category id "4" gives Id "4" and Value
      // "Tools". A missing product key throws KeyNotFoundException.
      var metadata = this.FieldsMetadata[BugzillaMetadata.ProductFieldName] as JObject;
      var productsField = new Field()
      {
        Name = BugzillaMetadata.ProductFieldName,
        DisplayName = BugzillaMetadata.ProductFieldDisplayName,
        DisplayOrder = 1,
        FieldType = FieldType.Enum,
        IsEditable = true,
        IsFoundationField = true,
        HasDependentFields =  true
      };

      foreach (JProperty p in metadata.Properties())
      {
        JObject item = (JObject)p.First;
        var value = new AcceptedValue
        {
          Id = item.Value<string>(BugzillaMetadata.CategoryIdFieldName),
          Value = p.Name
        };

        productsField.AcceptedValues.Add(value);
      }

      // The first product becomes the initial selection, or an empty string when there are none.
      productsField.Value = productsField.AcceptedValues.Count > 0 ? productsField.AcceptedValues[0].Id : "";
      return productsField;
    }

    /// <summary>
    /// Gets the versions field.
    /// </summary>
    /// <returns></returns>
    private Field GetVersionsField(string parentFieldValue)
    {
      var versionsField = new Field()
      {
        Name = BugzillaMetadata.VersionFieldName,
        DisplayName = BugzillaMetadata.VersionFieldDisplayName,
        DisplayOrder = 2,
        FieldType = FieldType.Enum,
        IsEditable = true,
        IsFoundationField = false,
        IsRequired = true,
        ShowInSubmissionScreen = true,
        ParentFieldName = BugzillaMetadata.ProductFieldName,
        ParentFieldValue = parentFieldValue
      };

      // With no product name, the field is returned without loading accepted values or setting a
      // value.
      if (string.IsNullOrEmpty(parentFieldValue))
      {
        return versionsField;
      }

      versionsField.AcceptedValues = GetVersionsAcceptedValues(parentFieldValue);

      // Value and DefaultValue both start at the first version, or at "" when the product lists
      // none.
      versionsField.Value = versionsField.DefaultValue = versionsField.AcceptedValues.Count > 0 ? versionsField.AcceptedValues[0].Id : "";

      return versionsField;
    }

    /// <summary>
    /// Gets the accepted values for version field.
    /// </summary>
    /// <param name="parentFieldValue">The parent field value.</param>
    /// <returns></returns>
    private List<AcceptedValue> GetVersionsAcceptedValues(string parentFieldValue)
    {
      // Scans the products until one's name equals parentFieldValue. Versions are plain strings
      // used as both Id and Value. No match returns an empty list; a matched product without a
      // version array throws NullReferenceException at Count.
      var metadata = this.FieldsMetadata[BugzillaMetadata.ProductFieldName] as JObject;
      var values = new List<AcceptedValue>();
      foreach (JProperty p in metadata.Properties())
      {
        JObject item = (JObject)p.First;
        if (parentFieldValue == p.Name)
        {
          JArray properties = item.Value<JArray>(BugzillaMetadata.VersionFieldName);
          for (int i = 0; i < properties.Count; ++i)
          {
            var value = new AcceptedValue
              {
                Id = properties[i].ToString(),
                Value = properties[i].ToString()
              };
            values.Add(value);
          }

          break;
        }
      }

      return values;
    }

    /// <summary>
    /// Gets the components field.
    /// </summary>
    /// <returns></returns>
    private Field GetComponentsField(string parentFieldValue)
    {
      var componentsField = new Field()
      {
        Name = BugzillaMetadata.ComponentFieldName,
        DisplayName = BugzillaMetadata.ComponentFieldDisplayName,
        DisplayOrder = 3,
        FieldType = FieldType.Enum,
        IsEditable = true,
        IsFoundationField = false,
        IsRequired = true,
        ShowInSubmissionScreen = true,
        ParentFieldName = BugzillaMetadata.ProductFieldName,
        ParentFieldValue = parentFieldValue
      };

      if (string.IsNullOrEmpty(parentFieldValue))
      {
        return componentsField;
      }

      // Components sit under the product as an object keyed by component name. Each component's
      // own category id becomes the Id, and its name becomes the Value.
      componentsField.AcceptedValues = GetComponentsAcceptedValues(parentFieldValue);
      componentsField.Value = componentsField.DefaultValue = componentsField.AcceptedValues.Count > 0 ? componentsField.AcceptedValues[0].Id : "";
      return componentsField;
    }

    /// <summary>
    /// Gets the accepted values for Components field.
    /// </summary>
    /// <param name="parentFieldValue">The parent field value.</param>
    /// <returns></returns>
    private List<AcceptedValue> GetComponentsAcceptedValues(string parentFieldValue)
    {
      var metadata = this.FieldsMetadata[BugzillaMetadata.ProductFieldName] as JObject;
      var values = new List<AcceptedValue>();
      foreach (JProperty p in metadata.Properties())
      {
        JObject item = (JObject)p.First;
        if (parentFieldValue == p.Name)
        {
          JObject component = item.Value<JObject>(BugzillaMetadata.ComponentFieldName);
          foreach (var q in component.Properties())
          {
            JObject v = (JObject)q.First;
            var value = new AcceptedValue
            {
              Id = v.Value<string>(BugzillaMetadata.CategoryIdFieldName),
              Value = q.Name
            };
            values.Add(value);
          }
          break;
        }
      }

      return values;
    }

    /// <summary>
    /// Gets the Found In field.
    /// </summary>
    /// <param name="parentFieldValue">The parent field value.</param>
    /// <returns></returns>
    private Field GetFoundInField(string parentFieldValue)
    {
      var foundInField = new Field()
      {
        Name = BugzillaMetadata.CustomFoundInFieldName,
        DisplayName = BugzillaMetadata.FoundInFieldDisplayName,
        DisplayOrder = 4,
        FieldType = FieldType.Enum,
        IsEditable = true,
        IsFoundationField = false,
        IsRequired = true,
        ShowInSubmissionScreen = true,
        ParentFieldName = BugzillaMetadata.ProductFieldName,
        ParentFieldValue = parentFieldValue
      };

      // Unlike versions and components, found-in choices come from the general field map and are
      // the same for every product; parentFieldValue is only recorded on the field.
      var metadata = this.FieldsMetadata[BugzillaMetadata.FieldsKey] as JObject;
      var properties = metadata.Value<JObject>(BugzillaMetadata.CustomFoundInFieldName)
                               .Value<JArray>(BugzillaMetadata.DefaultFieldValuesKey);
      foreach (JToken p in properties)
      {
        // Each default value is stringified, so numeric entries become their text form.
        string item = ((JValue)p).Value.ToString();

        foundInField.AcceptedValues.Add(
              new AcceptedValue
              {
                Id = item,
                Value = item
              });
      }

      foundInField.Value = foundInField.DefaultValue = foundInField.AcceptedValues.Count > 0 ? foundInField.AcceptedValues[0].Id : "";
      return foundInField;
    }

    /// <summary>
    /// Mirrors GetFoundInField for the build-number custom field, with the same general-map source
    /// and display order 5.
    /// </summary>
    private Field GetBuildNumberField(string parentFieldValue)
    {
      Field buildNumberField = new Field()
      {
        Name = BugzillaMetadata.CustomFoundInBuildNumberFieldName,
        DisplayName = BugzillaMetadata.FoundInBuildNumberDisplayName,
        DisplayOrder = 5,
        FieldType = FieldType.Enum,
        IsEditable = true,
        IsFoundationField = false,
        IsRequired = true,
        ShowInSubmissionScreen = true,
        ParentFieldName = BugzillaMetadata.ProductFieldName,
        ParentFieldValue = parentFieldValue
      };

      var metadata = this.FieldsMetadata[BugzillaMetadata.FieldsKey] as JObject;
      var properties = metadata.Value<JObject>(BugzillaMetadata.CustomFoundInBuildNumberFieldName)
                               .Value<JArray>(BugzillaMetadata.DefaultFieldValuesKey);
      foreach (JToken p in properties)
      {
        string item = ((JValue)p).Value.ToString();

        buildNumberField.AcceptedValues.Add(
              new AcceptedValue
              {
                Id = item,
                Value = item
              });
      }

      buildNumberField.Value = buildNumberField.DefaultValue = buildNumberField.AcceptedValues.Count > 0 ? buildNumberField.AcceptedValues[0].Id : "";
      return buildNumberField;
    }

    /// <summary>
    /// Gets the other fields.
    /// </summary>
    /// <param name="selectedParentValue">The selected parent value.</param>
    /// <returns></returns>
    private List<Field> GetChildFields(AcceptedValue selectedParentValue)
    {
      // The four fixed children take display orders 2 to 5, after the product's 1. Extra fields
      // from the general map continue from 6, in metadata order.
      List<Field> list = new List<Field>();
      list.Add(GetComponentsField(selectedParentValue.Value));
      list.Add(GetVersionsField(selectedParentValue.Value));
      list.Add(GetFoundInField(selectedParentValue.Value));
      list.Add(GetBuildNumberField(selectedParentValue.Value));
      var metadata = this.FieldsMetadata[BugzillaMetadata.FieldsKey] as JObject;
        int displayOrder = 6;

        foreach (JProperty p in metadata.Properties())
        {
          JToken property = p.First;
          // An entry becomes an extra field only if three things hold: its IsObsoleteFieldName
          // flag is true, its numeric type maps to an enum value above zero, and its name is not
          // in _userDefinedFields.
          bool isAttachment = property.Value<bool>(BugzillaMetadata.IsObsoleteFieldName);
          FieldType fieldType = this.MapTheType(property.Value<int>(BugzillaMetadata.FieldTypeFieldName));
          // property is the entry's value, so its parent JProperty supplies the field name.
          string propertyName = ((JProperty)property.Parent).Name;

          if (isAttachment)
          {
            if (fieldType > 0)
            {
              if (this._userDefinedFields == null || !this._userDefinedFields.Contains(propertyName))
              {
                // Extra fields record the product's category id as ParentFieldValue, whereas the
                // fixed children record its name.
                var field = new Field()
                {
                  Name = propertyName,
                  DisplayName = property.Value<string>(BugzillaMetadata.DisplayNameFieldName),
                  FieldType = fieldType,
                  IsEditable = true,
                  IsRequired = false,
                  DisplayOrder = displayOrder++,
                  ParentFieldName = BugzillaMetadata.ProductFieldName,
                  ParentFieldValue = selectedParentValue.Id
                };

                if (_dependentFields.Contains(field.Name))
                {
                  field.ShowInSubmissionScreen = true;
                }

                // Choice lists come from the default-values array. A choice field without that
                // array keeps no accepted values and no value, and non-choice types get neither.
                if (field.FieldType == FieldType.MultiSelect || field.FieldType == FieldType.Enum)
                {
                  var values = (JArray)property.Value<JArray>(BugzillaMetadata.DefaultFieldValuesKey);
                  if (values != null)
                  {
                    foreach (var v in values)
                    {
                      field.AcceptedValues.Add(
                        new AcceptedValue
                        {
                          Value = ((JValue)v).Value.ToString(),
                          Id = ((JValue)v).Value.ToString()
                        });
                    }

                    string defaultValue = property.Value<string>(BugzillaMetadata.DefaultValueFieldName);

                    // A configured default wins even if it is not among the listed values.
                    // Otherwise the first listed value is used, or "" when there are none.
                    field.Value = field.DefaultValue = defaultValue ?? (field.AcceptedValues.Count > 0 ? field.AcceptedValues[0].Id : "");
                  }
                }

                list.Add(field);
              }
            }

          }
        }
      return list;
    }

    /// <summary>
    /// Reports the type stored for a field name in the working list, or Unspecified for names not
    /// there, which Publish then sends verbatim.
    /// </summary>
    private FieldType MapTheType(string fieldName)
    {
      Field field = this.fieldsWithAcceptedValueArray.FirstOrDefault(f => f.Name == fieldName);
      if (field != null)
      {
        return field.FieldType;
      }

      return FieldType.Unspecified;
    }

    /// <summary>
    /// Maps the Bugzilla field type to Integrator type.
    /// </summary>
    /// <param name="fieldType"> The field type.</param>
    /// <returns></returns>
    private FieldType MapTheType(int fieldType)
    {
      // Numeric type codes from the metadata map as follows: 1 to text, 2 to enum, 3 to
      // multi-select, 4 to number and 5 to date. Anything else is Unspecified.
      switch (fieldType)
      {
        case 1:
          return FieldType.Text;
        case 2:
          return FieldType.Enum;
        case 3:
          return FieldType.MultiSelect;
        case 4:
          return FieldType.Number;
        case 5:
          return FieldType.Date;

        default:
          return FieldType.Unspecified;
      }
    }

    /// <summary>
    /// Sends the JSON body as a POST and hands back the Location header value read by
    /// NetUtils.GetResponseHeader.
    /// </summary>
    private string GetResponseHeader(string url, string json, int timeOutInMS)
    {
      var request = NetUtils.CreateHttpWebRequest(new Uri(url), WebRequestMethods.Http.Post, "application/json", "application/json", timeOutInMS);
      return NetUtils.GetResponseHeader(request, HeaderAttributes.Location, json);
    }

    /// <summary>
    /// Interprets the exceptions thrown by .Net service layer into Integrator exceptions.
    /// </summary>
    /// <param name="exception">The exception.</param>
    /// <returns>
    /// The publishing exception.
    /// </returns>
    private PublishingException InterpretException(Exception exception)
    {
      // An existing PublishingException is thrown again rather than returned, so it reaches the
      // caller unchanged even through "throw this.InterpretException(...)".
      if (exception is PublishingException)
      {
        throw (PublishingException)exception;
      }

      // defaults
      var interpretedException = new PublishingException(exception.Message, exception);

      var webException = exception as WebException;
      if (webException != null)
      {
        // A WebException without a response gets the service URL message.
        if (webException.Response == null)
        {
          interpretedException = new PublishingException(BugzillaMetadata.ServiceUrlErrorMessage, exception);
        }
        else
        {
          // Proxy authentication failures keep the original message; for other statuses the
          // response body is inspected.
          HttpStatusCode statusCode = ((HttpWebResponse)webException.Response).StatusCode;
          if (statusCode == HttpStatusCode.ProxyAuthenticationRequired)
          {
            interpretedException = new PublishingException(exception.Message, exception);
          }
          else
          {
            using (Stream responseStream = webException.Response.GetResponseStream())
            {
              using (var reader = new StreamReader(responseStream, Encoding.UTF8))
              {
                // Only JSON bodies are parsed. Json.NET reads whole numbers into object slots as
                // long, which is why the error code is tested as long. Codes 300 and 32000 pick
                // specific messages, and any other code keeps the default built from the
                // exception's own message.
                if (webException.Response.ContentType.ToLower().Contains("application/json"))
                {
                  string content = reader.ReadToEnd();
                  var response = JsonConvert.DeserializeObject<Dictionary<string, object>>(content);
                  if (response != null)
                  {
                    if (response.ContainsKey(BugzillaMetadata.ErrorCodeFieldName))
                    {
                      if (response[BugzillaMetadata.ErrorCodeFieldName] is long)
                      {
                        long errorCode = (long)response[BugzillaMetadata.ErrorCodeFieldName];
                        switch (errorCode)
                        {
                          case 300:

                            interpretedException = new PublishingException(BugzillaMetadata.PublisherVerifyErrorMessage, exception);
                            break;
                          case 32000:

                            interpretedException = new PublishingException(BugzillaMetadata.InvalidUserDataErrorMessage, exception);
                            break;
                        }
                      }
                    }
                  }
                }
              }
            }
          }
        }
      }

      return interpretedException;
    }
  }
}
