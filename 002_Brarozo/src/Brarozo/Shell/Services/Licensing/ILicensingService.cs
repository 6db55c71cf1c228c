namespace Brarozo.Shell.Services.Licensing
{
	using A;

	/// <summary>
	/// The program's licensing: the licence file and the calls to the licence web service
	/// (A.YF). The start's licence check (A.LicenseValidator) and the view models share the one
	/// instance the container holds.
	/// </summary>
	internal interface ILicensingService
	{
		bool IsFirstTimeUse { get; }

		bool IsAccountVerified { get; }

		/// <summary>
		/// Identifies this computer (MAC address, system UUID and volume serial number).
		/// </summary>
		string ComputerId { get; }

		/// <summary>
		/// Checks the licence file, and reports its absence.
		/// </summary>
		LicenseValidationResult ValidateLicense();

		/// <summary>
		/// Checks the licence file against this computer and the activation code, and asks the
		/// licence service when validateOnline is set.
		/// </summary>
		LicenseValidationResult ActivateCurrentPCWithProLicense(string activationCode = null, bool validateOnline = false);

		RegistrationResult ActivateFreeLicense(string email, string password);

		ActivationResult ActivateProLicense(string activationCode, string email, string password, bool isAuthenticated = false);

		DeactivationResult DeactivateLicense(string email, string activationCode);

		void SendUsageInfo(string eventName, string additionalInfo);

		ResultCode ResetPassword(string email);

		ResultCode SendActivationEmailAsync(string email);

		/// <summary>
		/// The licence of the licence file, or null when there is none for this computer.
		/// </summary>
		AccountLicense GetCurrentLicense();

		/// <summary>
		/// Deletes the licence file.
		/// </summary>
		void RevertToTheFree();
	}
}
