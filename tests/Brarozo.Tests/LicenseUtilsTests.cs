/*
 * Checks that LicenseService refuses to write a licence-info request for a licence that is absent,
 * unsigned or signed by a foreign key, and that the wizard routes from its welcome page. Each file
 * path lies in a directory of its own, and every refusal is checked to leave no request file
 * behind. PageFactory creates the pages MainViewModel asks for, so Next and Previous can be driven
 * without the program's container.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;
using Brarozo.LicenseUtils.Factories;
using Brarozo.LicenseUtils.Models;
using Brarozo.LicenseUtils.Services.Licensing;
using Brarozo.LicenseUtils.ViewModels;
using Caliburn.PresentationFramework.ApplicationModel;
using Xunit;

namespace Brarozo.Tests
{
  public class LicenseUtilsTests
  {
    /// <summary>
    /// Signs the licence with a key made here and dropped at once, so it is not the shipped key's.
    /// </summary>
    internal static void SignWithThrowawayKey(XmlDocument doc)
    {
      // A 2048-bit key is generated in memory and disposed when the block ends, and it is used
      // nowhere else.
      using (var otherKey = new RSACryptoServiceProvider(2048))
      {
        var signedXml = new SignedXml(doc) { SigningKey = otherKey };
        // An empty URI references the whole document, and the enveloped-signature transform keeps
        // the Signature element out of its own digest.
        var reference = new Reference("");
        reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
        signedXml.AddReference(reference);
        signedXml.ComputeSignature();
        // The signature is appended inside the root element, which is the enveloped form the
        // reference expects.
        doc.DocumentElement.AppendChild(doc.ImportNode(signedXml.GetXml(), true));
      }
    }

    private static string TempFile(string name)
    {
      // The directory name is a new GUID on every call, so each path is unique, and the directory
      // holds only what the test writes there.
      var dir = Path.Combine(Path.GetTempPath(), "lic-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(dir);
      return Path.Combine(dir, name);
    }

    [Fact]
    public void LicenceInfoFileIsRefusedForAMissingLicence()
    {
      var request = TempFile("request.txt");

      // none.lic is never created, and xUnit requires the thrown type to be exactly Exception, not
      // a subclass.
      var error = Assert.Throws<Exception>(() => new LicenseService().GenerateLicenseInfoFile(TempFile("none.lic"), request));

      Assert.Contains("Cannot find license", error.Message);
      // The request path lies in a fresh directory, so its absence shows that nothing was written
      // before the failure.
      Assert.False(File.Exists(request));
    }

    [Fact]
    public void LicenceInfoFileIsRefusedForALicenceNotSignedByTheShippedKey()
    {
      // A well-formed licence that hasn't expired, once unsigned and once signed by a key of its own.
      var doc = new XmlDocument();
      doc.LoadXml("<license id=\"1\" expiration=\"2999-01-01T00:00:00\" type=\"Subscription\" Email=\"a@b.c\" ActivationCode=\"X\" ComputerID=\"Y\" />");
      var unsigned = TempFile("unsigned.lic");
      File.WriteAllText(unsigned, doc.OuterXml);
      // The document is signed in place after the unsigned copy is saved, so the two files differ
      // only by the Signature element.
      SignWithThrowawayKey(doc);
      var foreign = TempFile("foreign.lic");
      File.WriteAllText(foreign, doc.OuterXml);

      foreach (var licence in new[] { unsigned, foreign })
      {
        var request = TempFile("request.txt");
        // Both cases give the same ApplicationException and message, so these assertions cannot
        // tell an unsigned licence from a foreign-signed one.
        var error = Assert.Throws<ApplicationException>(() => new LicenseService().GenerateLicenseInfoFile(licence, request));
        Assert.Equal("License file was corrupted.", error.Message);
        Assert.False(File.Exists(request));
      }
    }

    /// <summary>
    /// Creates the wizard pages as the container would. The program's container can't be built
    /// here: its dialog service (and DialogViewModel) carry WPF types in their signatures.
    /// </summary>
    private class PageFactory : IViewModelFactory
    {
      public T Create<T>() where T : INotifyPropertyChanged
      {
        if (typeof(T) == typeof(ImportLicenseViewModel)) return (T)(object)new ImportLicenseViewModel(null, new EventAggregator());
        if (typeof(T) == typeof(DeactivateOfflineViewModel)) return (T)(object)new DeactivateOfflineViewModel(null);
        // Any other requested type, WelcomeViewModel included, gets a welcome page built over this
        // factory.
        return (T)(object)new WelcomeViewModel(this);
      }

      /// <summary>
      /// Release does nothing, so pages handed back are not tracked.
      /// </summary>
      public void Release(INotifyPropertyChanged viewModel) { }
    }

    [Fact]
    public void WelcomePageRoutesNextToTheChosenTask()
    {
      var factory = new PageFactory();
      // Only the factory and an event aggregator are supplied; the other two dependencies are
      // null.
      var main = new MainViewModel(null, factory, null, new EventAggregator());
      var welcome = factory.Create<WelcomeViewModel>();
      // Routing starts from the active page, so the welcome page is made active before its Task is
      // set.
      main.ActiveItem = welcome;

      welcome.Task = TaskEnum.DeactivateOffline;
      main.Next();
      Assert.IsType<DeactivateOfflineViewModel>(main.ActiveItem);

      // Previous returns to the welcome page, whose Task can then be changed for a second route.
      main.Previous();
      welcome.Task = TaskEnum.ImportLicense;
      main.Next();
      Assert.IsType<ImportLicenseViewModel>(main.ActiveItem);
      // On the import page CanNext is false.
      Assert.False(main.CanNext);
    }
  }
}
