using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Xml;
using A;
using Brarozo.Shell.Services.Licensing;
using Xunit;

namespace Brarozo.Tests
{
  /// <summary>
  /// The main program's licensing (A.YF behind the shell's ILicensingService) against the
  /// licence-server stand-in, which refuses everything. The licence file is YF.EB, in the program's
  /// folder (here the test host's); the tests that write it delete it again.
  /// </summary>
  public class LicensingTests
  {
    [Fact]
    public void CheckReportsAMissingLicenceFile()
    {
      File.Delete(YF.EB);

      Assert.Equal(SF.K, new YF().ValidateLicense().Status);
    }

    [Fact]
    public void LicenceFileNotSignedByTheShippedKeyIsRefused()
    {
      var doc = new XmlDocument();
      doc.LoadXml("<license id=\"1\" expiration=\"2999-01-01T00:00:00\" type=\"Trial\" Email=\"a@b.c\" />");
      LicenseUtilsTests.SignWithThrowawayKey(doc);
      File.WriteAllText(YF.EB, doc.OuterXml);
      try
      {
        ILicensingService service = new YF();
        Assert.Equal(SF.H, service.ValidateLicense().Status);
        Assert.Null(service.GetCurrentLicense());
      }
      finally
      {
        File.Delete(YF.EB);
      }
    }

    [Fact]
    public void ActivationsAndDeactivationAreRefusedByTheLicenceServer()
    {
      using (var server = LicensingServer.Server.Start())
      {
        SE.Address = server.Address;
        ILicensingService service = new YF();

        Assert.Equal(ResultCode.AccountNotFound, service.ActivateFreeLicense("a@b.c", "secret").Code);
        Assert.Equal(ResultCode.ActivationCodeNotFound, service.ActivateProLicense("CODE-1", "a@b.c", "secret").Code);
        Assert.Equal(ResultCode.ProductActivationNotFound, service.DeactivateLicense("a@b.c", "CODE-1").Code);
        Assert.False(File.Exists(YF.EB));
      }
    }

    [Fact]
    public void StoppedLicenceServerCannotBeReached()
    {
      // The endpoint of a stand-in that isn't running: a free port nothing listens on. (Under Mono
      // a stopped WCF host's port may still accept connections for a while.)
      var probe = new TcpListener(IPAddress.Loopback, 0);
      probe.Start();
      var port = ((IPEndPoint)probe.LocalEndpoint).Port;
      probe.Stop();
      SE.Address = "http://127.0.0.1:" + port + "/LicensingService.svc";
      ILicensingService service = new YF();

      Assert.Equal(ResultCode.CannotConnectToLicensingServer, service.ActivateFreeLicense("a@b.c", "secret").Code);
    }
  }
}
