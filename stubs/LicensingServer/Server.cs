// Stands in for the licence server: a WCF service on 127.0.0.1 implementing 001's ILicensingService
// over BasicHttpBinding. It makes no licence: every activation, validation, deactivation and account
// request is refused with a result code, and CheckForUpdate offers no update.
using System;
using System.Net;
using System.ServiceModel;
using System.Threading;
using QASymphony.Wcf.Contracts.Requests;
using QASymphony.Wcf.Contracts.Responses;
using Solrevan.WebServices.Licensing.Contracts;
using Solrevan.WebServices.Licensing.Contracts.Requests;
using Solrevan.WebServices.Licensing.Contracts.Responses;

namespace LicensingServer
{
  /// <summary>
  /// One Server instance answers every call, possibly several at once, and it keeps no state beyond
  /// its host and port. Start with port 0 briefly binds a loopback listener to learn a free port
  /// and then releases it before the host opens. Process routes on the request's runtime type and
  /// tests ActivateProductRequestV2 ahead of ActivateProductRequest. An unknown type gets an
  /// exception detail instead of a result code. Main defaults to port 8086 and blocks forever.
  /// </summary>
  [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
  public class Server : ILicensingService, IDisposable
  {
    /// <summary>The licence service's codes for the refusals it gives.</summary>
    public const int UnAuthorized = 501, ActivationCodeNotFound = 600, AccountNotFound = 610, ProductActivationNotFound = 611;

    private ServiceHost _host;

    public int Port { get; private set; }
    public string Address { get { return "http://127.0.0.1:" + Port + "/LicensingService.svc"; } }

    /// <summary>Starts on the given port, or on a free one when it is 0.</summary>
    public static Server Start(int port = 0)
    {
      if (port == 0)
      {
        var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
      }
      var server = new Server { Port = port };
      server._host = new ServiceHost(server);
      server._host.AddServiceEndpoint(typeof(ILicensingService), new BasicHttpBinding(), server.Address);
      server._host.Open();
      return server;
    }

    public Response Process(Request request)
    {
      if (request is ActivateFreeLicenseRequest) return new ActivateFreeLicenseResponse { ResultCode = AccountNotFound };
      if (request is StartLiteVersionRequest) return new StartLiteVersionResponse { ResultCode = AccountNotFound };
      if (request is ActivateProductRequestV2) return new ActivateProductResponse { ResultCode = ActivationCodeNotFound };
      if (request is ActivateProductRequest) return ActivateProduct((ActivateProductRequest)request);
      if (request is ComputerDeactivationRequest) return DeactivateComputer((ComputerDeactivationRequest)request);
      if (request is ValidateLicenseRequest) return new ValidateLicenseResponse { ResultCode = ActivationCodeNotFound };
      if (request is ValidateBetaLicenseRequest) return ValidateBetaLicense((ValidateBetaLicenseRequest)request);
      if (request is ResetCustomerPasswordRequest) return new ResetCustomerPasswordResponse { ResultCode = AccountNotFound };
      if (request is ResendActivationEmailRequest) return new ResendActivationEmailResponse { ResultCode = AccountNotFound };
      if (request is TrackUsageRequest) return new TrackUsageResponse { ResultCode = UnAuthorized };
      if (request is CheckForUpdateRequest) return CheckForUpdate((CheckForUpdateRequest)request);
      if (request is RegenerateLicenseRequest) return new RegenerateLicenseResponse { ResultCode = UnAuthorized };
      if (request is GenerateLicenseRequest) return GenerateLicense((GenerateLicenseRequest)request);
      return new Response { Exception = new QASymphony.Wcf.Contracts.Responses.ExceptionDetail { Type = "NotSupported", Message = "Request " + request.GetType().Name + " is not served." } };
    }

    public GenerateActivationCodesResponse GenerateActivationCodes(GenerateActivationCodesRequest request)
    {
      return new GenerateActivationCodesResponse { ResultCode = UnAuthorized, ActivationCodes = new string[0] };
    }

    public UpdateAccountsResponse UpdateAccounts(UpdateAccountsRequest request)
    {
      return new UpdateAccountsResponse { ResultCode = UnAuthorized };
    }

    public ValidateBetaLicenseResponse ValidateBetaLicense(ValidateBetaLicenseRequest request)
    {
      return new ValidateBetaLicenseResponse { Expired = true };
    }

    public GenerateLicenseResponse GenerateLicense(GenerateLicenseRequest request)
    {
      return new GenerateLicenseResponse { ResultCode = UnAuthorized };
    }

    public ActivateProductResponse ActivateProduct(ActivateProductRequest request)
    {
      return new ActivateProductResponse { ResultCode = ActivationCodeNotFound };
    }

    /// <summary>No newer release is ever offered.</summary>
    public CheckForUpdateResponse CheckForUpdate(CheckForUpdateRequest request)
    {
      return new CheckForUpdateResponse();
    }

    public AssociateUserAccountWithActivationCodeResponse AssociateUserAccountWithActivationCode(AssociateUserAccountWithActivationCodeRequest request)
    {
      return new AssociateUserAccountWithActivationCodeResponse { ResultCode = ActivationCodeNotFound };
    }

    public ComputerDeactivationResponse DeactivateComputer(ComputerDeactivationRequest request)
    {
      return new ComputerDeactivationResponse { ResultCode = ProductActivationNotFound };
    }

    public ActivationListResponse GetActivationsByActivationCode(ActivationListRequest request)
    {
      return new ActivationListResponse { ResultCode = UnAuthorized, Activations = new Activation[0] };
    }

    public ActivationCodesResponse GetActivationCodesByQASAccount(ActivationCodesRequest request)
    {
      return new ActivationCodesResponse { ResultCode = UnAuthorized, ActivationCodes = new string[0] };
    }

    public void Dispose()
    {
      if (_host.State == CommunicationState.Opened) _host.Close(); else _host.Abort();
    }

    public static void Main(string[] args)
    {
      var server = Start(args.Length > 0 ? int.Parse(args[0]) : 8086);
      Console.WriteLine("Licence server stand-in listening on " + server.Address);
      Thread.Sleep(Timeout.Infinite);
    }
  }
}
