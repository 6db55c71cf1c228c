/*
 * Holds the program's English interface texts in two forms: public constants for the activation
 * messages, and a name-to-text table that is read through the one shared instance and its
 * GetString lookup, which falls back to the name itself for unknown entries.
 */
using System.Collections.Generic;

namespace solreVan.Core.Localization
{
  /// <summary>
  /// The program's user-interface texts in English, by name.
  /// </summary>
  public class Language
  {
    public const string WaitForActivate = "Activating, please wait...";
    /// <summary>
    /// A composite format string: its {0} is filled in by the caller, for example with
    /// string.Format, while the other constants here take no arguments.
    /// </summary>
    public const string ErrorWasOccurred = "An error occurred: {0}";
    public const string ActivationSerialNotFound = "The activation code was not found. Please check it and try again.";
    public const string LicenseExpired = "The licence of this activation code has expired.";
    public const string ExceedActivationLimit = "This activation code has reached its limit of activated computers.";
    public const string NeedAccountRegistrationToInstallAnotherCopy = "Please register an account to activate another copy with this activation code.";

    /// <summary>
    /// Built once when the type is initialized; Instance returns this same object every time.
    /// </summary>
    private static readonly Language _instance = new Language();

    /// <summary>
    /// Keys are compared with the dictionary's default case-sensitive string comparison, so
    /// "productactivation" finds no text.
    /// </summary>
    private readonly Dictionary<string, string> _texts = new Dictionary<string, string>
    {
      { "ProductActivation", "Product Activation" },
      { "MyProAccount", "My Pro Account" },
      { "MyqTraceAccount", "My Account" },
      { "ActivationMessage", "Sign in with your account e-mail and password." },
      { "ActivationFirertimeMessage", " A new account is registered with them if none exists yet." },
    };

    public static Language Instance
    {
      get { return _instance; }
    }

    /// <summary>
    /// The text of the given name, or the name itself when it has none.
    /// </summary>
    public string GetString(string name)
    {
      string text;
      // Example: GetString("MyProAccount") gives "My Pro Account", and GetString("Unknown") gives
      // "Unknown"; a null name makes TryGetValue throw.
      return _texts.TryGetValue(name, out text) ? text : name;
    }
  }
}
