/*
 * Holds only constants and no logic: URL templates with composite format placeholders, key names
 * for reading the server's JSON, the names shown for the offered fields, and the texts of errors
 * shown to the user.
 */
namespace solreVan.Publishing.Bugzilla
{
  /// <summary>
  /// URL templates, JSON key names, labels and messages of the Bugzilla adapter. Each URL template
  /// starts from the settings URL ({0}) and takes the user ({1}) and password ({2}).
  /// </summary>
  public static class BugzillaMetadata
  {
    /// <summary>
    /// Example: with settings URL U, user u and password p, this gives
    /// U/rest/login?login=u&amp;password=p, with the values inserted exactly as given.
    /// </summary>
    public const string LoginUrl = "{0}/rest/login?login={1}&password={2}";
    /// <summary>
    /// Unlike the REST templates, this one passes the credentials to config.cgi as Bugzilla_login
    /// and Bugzilla_password, and ctype=json asks for a JSON answer.
    /// </summary>
    public const string BuildConfigUrl = "{0}/config.cgi?ctype=json&Bugzilla_login={1}&Bugzilla_password={2}";
    public const string BugUrl = "{0}/rest/bug?login={1}&password={2}";
    /// <summary>
    /// Takes only the settings URL; the {1} and {2} placeholders do not appear here.
    /// </summary>
    public const string RestUrl = "{0}/rest";

    public const string Token = "token";
    public const string ErrorCodeFieldName = "code";
    public const string FieldsKey = "field";
    public const string ProductFieldName = "product";
    public const string ComponentFieldName = "component";
    public const string VersionFieldName = "version";
    public const string CategoryIdFieldName = "id";
    /// <summary>
    /// The cf_ prefix marks Bugzilla custom fields; these two match the Found In display names
    /// below.
    /// </summary>
    public const string CustomFoundInFieldName = "cf_found_in";
    public const string CustomFoundInBuildNumberFieldName = "cf_found_in_build_number";
    public const string DefaultFieldValuesKey = "values";
    // A field is offered only while this flag of its metadata is true.
    public const string IsObsoleteFieldName = "is_active";
    public const string FieldTypeFieldName = "type";
    public const string DisplayNameFieldName = "description";
    public const string DefaultValueFieldName = "default_value";

    public const string ProductFieldDisplayName = "Product";
    public const string ComponentFieldDisplayName = "Component";
    public const string VersionFieldDisplayName = "Version";
    public const string FoundInFieldDisplayName = "Found In";
    public const string FoundInBuildNumberDisplayName = "Found In Build Number";

    public const string PublisherVerifyErrorMessage = "Bugzilla refused the log-in. Please check the user name and password.";
    public const string ServiceUrlErrorMessage = "Could not reach the Bugzilla service. Please check the URL.";
    public const string InvalidUserDataErrorMessage = "Bugzilla refused the bug's values. Please check the fields.";
    public const string OutOfMemory = "Files in your Test Run may be too large to attach to Bugzilla. Please consider attaching Test Run content during Test Execution instead.";
  }
}
