/*
 * Declares the WCF service contract through which clients work with activation codes, licenses,
 * activations, accounts and update checks. Each typed operation takes one request class from the
 * Requests namespace and returns its matching response, and all of them build on the imported
 * Request and Response base types. Process is a general entry point that accepts the base Request.
 * Request types without their own operation here, such as TrackUsageRequest or
 * StartLiteVersionRequest, can only be sent through Process.
 */
using System.ServiceModel;
using QASymphony.Wcf.Contracts;
using QASymphony.Wcf.Contracts.Requests;
using QASymphony.Wcf.Contracts.Responses;

using Solrevan.WebServices.Licensing.Contracts.Requests;
using Solrevan.WebServices.Licensing.Contracts.Responses;


namespace Solrevan.WebServices.Licensing.Contracts
{
    [ServiceContract]
    public interface ILicensingService
    {
        /// <summary>
        /// The explicit Name fixes the operation name on the wire. ServiceKnownType makes WCF call
        /// the static GetKnownTypes method on KnownTypeProvider to learn which Request and Response
        /// subclasses this polymorphic operation may serialize and deserialize.
        /// </summary>
        [OperationContract(Name = "Process")]
        [ServiceKnownType("GetKnownTypes", typeof(KnownTypeProvider))]
        Response Process(Request request);

        /// <summary>
        /// The remaining operations take their wire names from the method names, so renaming a
        /// method changes the contract that clients bind to.
        /// </summary>
        [OperationContract]
        GenerateActivationCodesResponse GenerateActivationCodes(GenerateActivationCodesRequest request);

        [OperationContract]
        UpdateAccountsResponse UpdateAccounts(UpdateAccountsRequest request);

        [OperationContract]
        ValidateBetaLicenseResponse ValidateBetaLicense(ValidateBetaLicenseRequest request);

        [OperationContract]
        GenerateLicenseResponse GenerateLicense(GenerateLicenseRequest request);

        [OperationContract]
        ActivateProductResponse ActivateProduct(ActivateProductRequest request);

        [OperationContract]
        CheckForUpdateResponse CheckForUpdate(CheckForUpdateRequest request);

        [OperationContract]
        AssociateUserAccountWithActivationCodeResponse AssociateUserAccountWithActivationCode(
            AssociateUserAccountWithActivationCodeRequest request);
        
        [OperationContract]
        ComputerDeactivationResponse DeactivateComputer(ComputerDeactivationRequest request);

        [OperationContract]
        ActivationListResponse GetActivationsByActivationCode(ActivationListRequest request);

        [OperationContract]
        ActivationCodesResponse GetActivationCodesByQASAccount(ActivationCodesRequest request);
    }
}
