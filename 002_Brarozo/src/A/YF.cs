/*
 * Manages a per-machine license file checked with Rhino.Licensing and talks to a remote licensing
 * service over WCF to activate, validate, deactivate and track usage. The license file at EB is
 * the shared state: activation writes it, deactivation and reverting delete it, and every check
 * starts by testing whether it exists. Local checks verify the file against an embedded public
 * key, and for Subscription licenses they also compare the stored machinenameid attribute with a
 * hardware-derived ComputerId. Each remote call opens a fresh service channel and closes it in a
 * finally block. Two flags, account verification and first-time use, are loaded in the constructor
 * and refreshed after a license is written.
 */
using Brarozo.Shell.Services.Licensing;
using log4net;
using PellaTia.Wcf.Clients;
using QASymphony.Wcf.Contracts.Requests;
using solreVan.Core.Utilities;
using System;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.ServiceModel;
using Solrevan.WebServices.Licensing.Contracts;
using Solrevan.WebServices.Licensing.Contracts.Requests;
using Solrevan.WebServices.Licensing.Contracts.Responses;
using ILicensingService = Solrevan.WebServices.Licensing.Contracts.ILicensingService;
using QF = A.LicenseValidationResult;
using KF = A.AccountLicense;
using OF = A.ActivationResult;
using PF = A.DeactivationResult;
using RF = A.RegistrationResult;

namespace A
{
	internal class YF : Brarozo.Shell.Services.Licensing.ILicensingService
	{
		/// <summary>
		/// Full path of the license file: the product name plus ".license", in the application
		/// folder. Its presence alone decides whether ValidateLicense and GetCurrentLicense go any
		/// further.
		/// </summary>
		public static readonly string EB = Path.Combine(solreVan.Core.AppContext.AppFolder, AssemblyUtils.ProductName + ".license");

		/// <summary>
		/// User-facing message fragments. Several end with "Please visit" and are paired with a
		/// following constant that starts "to acquire".
		/// </summary>
		public const string wh = "Your copy of solreVan is expired. Please visit";

		public const string wi = "to acquire a new version.";

		public const string wj = "Your solreVan trial is expired. Please enter an activation code or visit";

		public const string wk = "to acquire an activation code.";

		public const string wl = "Your activation code is expired. Please enter a new code or visit";

		public const string wm = "to acquire a new one.";

		public const string wn = "solreVan license cannot be validated. Please check your internet connection.";

		public const string wo = "solreVan license cannot be deactivated. Please check your internet connection.";

		public const string wp = "solreVan license cannot be validated. Please contact customer support.";

		public const string wq = "Cannot validate your license. Please re-activate your license.";

		/// <summary>
		/// Format template with two placeholders: {0} after "within" and {1} directly after "day";
		/// wt has the same shape.
		/// </summary>
		public const string wr = "Your trial license will be expired within {0} day{1}. Please visit";

		public const string ws = "to acquire activation code.";

		public const string wt = "Your license will be expired within {0} day{1}. Please visit";

		public const string wu = "to acquire activation code.";

		public const string wv = "Your activation code is not found. Please enter a new code or visit";

		public const string ww = "to acquire a new one.";

		public const string wx = "There have been 3 license keys registered for this activation code. Please visit";

		public const string R = "to acquire new activation code.";

		public const string S = "You need to register an account on";

		public const string T = "to activate solreVan on another machine.";

		public const string U = "Thank you for activating your solreVan copy. The license will be expired on {0:MM/dd/yyyy}.";

		public const string V = "Thank you for starting your solreVan copy.";

		private const string AccountInfoNotCorrectMessage = "Your account information is not correct. Please check your email and password.";

		public const string X = "There is an account registered with the email you provided. Please use another email address.";

		public const string Y = "Your account information is incorrect. Please check your email and password.";

		public const string Z = "You need to enter account which is associated with this activation code to activate solreVan on another machine.";

		public const string AB = "Your activation code is not associated with the account you entered. Please check your email and password.";

		public const string BB = "Activation Code does not match the one in the license key. Please enter correct activation code or use correct license file.";

		public const string CB = "Computer ID does not match the one in the license key. Please use correct license file.";

		private const string LicensingCertificateSubject = "CN=activation.pellatia.com";

		/// <summary>
		/// Static, so the hardware-derived id is computed at most once per process and shared by
		/// every instance. The ComputerId property fills it lazily.
		/// </summary>
		private static string computerId;

		private bool isAccountVerified;

		private bool isFirstTimeUse;

		protected static ILog wy = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		private static string ComputerID
		{
			get
			{
				return YF.computerId;
			}
			set
			{
				YF.computerId = value;
			}
		}

		/// <summary>
		/// Order matters: LoadFirstTimeUse reads IsAccountVerified when the registry has no value
		/// yet, so verification must be loaded first.
		/// </summary>
		public YF()
		{
			this.LoadAccountVerification();
			this.LoadFirstTimeUse();
		}

		/// <summary>
		/// A missing license file yields status SF.K without building a validator or contacting the
		/// server. Otherwise the full check runs with online validation on and no activation code
		/// to compare.
		/// </summary>
		public QF ValidateLicense()
		{
			bool flag = !File.Exists(EB);
			QF result;
			if (flag)
			{
				QF qf = new QF();
				qf.Status = SF.K;
				result = qf;
			}
			else
			{
				result = this.ActivateCurrentPCWithProLicense(null, true);
			}
			return result;
		}

		/// <summary>
		/// Verifies the license file with the embedded public key, then applies extra checks to
		/// Subscription licenses: the machine id must match, an optional activation code must
		/// match, and an optional online validation runs. Next it tests the expiry window. A
		/// license that passes everything falls through to SF.C, which carries the stored email,
		/// password, code and expiry. Validator exceptions are turned into statuses, so callers get
		/// a result object instead of an exception.
		/// </summary>
		public QF ActivateCurrentPCWithProLicense(string activationCode = null, bool validateOnline = false)
		{
			string text = this.ReadPublicKey();
			Rhino.Licensing.LicenseValidator licenseValidator = new Rhino.Licensing.LicenseValidator(text, EB);
			try
			{
				// Throws LicenseExpiredException or LicenseNotFoundException, which the catch
				// blocks below map to statuses; any other failure becomes SF.N.
				licenseValidator.AssertValidLicense();
				Rhino.Licensing.LicenseType licenseType = licenseValidator.LicenseType;
				bool flag = licenseType == Rhino.Licensing.LicenseType.Subscription;
				if (flag)
				{
					string computerId = this.ComputerId;
					// The machinenameid attribute must equal this machine's ComputerId, so a
					// license file copied from another computer returns SF.I. If the attribute is
					// absent, the indexer throws and the general catch handles it.
					bool flag2 = computerId != licenseValidator.LicenseAttributes["machinenameid"];
					if (flag2)
					{
						QF qf = new QF();
						qf.Status = SF.I;
						return qf;
					}
					bool flag3 = !string.IsNullOrEmpty(activationCode);
					if (flag3)
					{
						// Both sides are trimmed and compared without regard to case, so " abc-123
						// " matches "ABC-123". A mismatch returns SF.J.
						bool flag4 = !activationCode.Trim().Equals(licenseValidator.LicenseAttributes["ActivationCode"].Trim(), StringComparison.InvariantCultureIgnoreCase);
						if (flag4)
						{
							QF qf2 = new QF();
							qf2.Status = SF.J;
							return qf2;
						}
					}
					bool flag5 = validateOnline;
					if (flag5)
					{
						ResultCode resultCode = this.ValidateActivationCode(computerId, licenseValidator.LicenseAttributes["ActivationCode"]);
						// Validation goes on locally when the server reports LicenseValid or
						// ServerError. ValidateActivationCode also returns LicenseValid when the
						// call itself fails, so an unreachable server does not block a
						// Subscription license.
						bool flag6 = resultCode != ResultCode.LicenseValid && resultCode != ResultCode.ServerError;
						if (flag6)
						{
							if (YF.wy.IsInfoEnabled)
							{
								YF.wy.Info("Verifying Activation Code result code: " + resultCode.ToString() + ".");
							}
							// When the server reports Deactivated, the local license file is
							// removed. A failed delete is only logged, and SF.L is still returned.
							bool flag7 = resultCode == ResultCode.Deactivated;
							if (flag7)
							{
								try
								{
									File.Delete(EB);
								}
								catch
								{
									YF.wy.Error("Cannot delete the license file when validating license");
								}
								QF qf11 = new QF();
								qf11.Status = SF.L;
								return qf11;
							}
							bool flag8 = resultCode == ResultCode.ExceedsInstallationLimit;
							if (flag8)
							{
								QF qf3 = new QF();
								qf3.Status = SF.P;
								return qf3;
							}
							QF qf4 = new QF();
							qf4.Status = SF.O;
							return qf4;
						}
					}
				}
				// The warning window is 7 days for Trial licenses and 30 days for any other type.
				int num = (licenseType == Rhino.Licensing.LicenseType.Trial) ? 7 : 30;
				// TimeSpan.Days truncates. A trial with 7 days and 23 hours left gives 7, which is
				// within 7 and returns SF.D. A subscription with 45 days left gives 45, which is
				// over 30 and falls through to SF.C.
				int days = (licenseValidator.ExpirationDate - DateTime.UtcNow).Days;
				bool flag9 = days <= num;
				if (flag9)
				{
					SF status = (licenseType == Rhino.Licensing.LicenseType.Trial) ? SF.D : SF.F;
					QF qf5 = new QF();
					qf5.Status = status;
					qf5.LicenseInfo = new KF
					{
						ExpirationDate = licenseValidator.ExpirationDate,
						License = ((licenseType == Rhino.Licensing.LicenseType.Trial) ? JF.C : JF.B)
					};
					return qf5;
				}
			}
			catch (Rhino.Licensing.LicenseExpiredException)
			{
				// An expired Trial maps to SF.E and any other expired type maps to SF.G. No
				// license info is attached.
				SF status2 = (licenseValidator.LicenseType == Rhino.Licensing.LicenseType.Trial) ? SF.E : SF.G;
				QF qf6 = new QF();
				qf6.Status = status2;
				return qf6;
			}
			catch (Rhino.Licensing.LicenseNotFoundException)
			{
				QF qf7 = new QF();
				qf7.Status = SF.H;
				qf7.Message = "solreVan license cannot be validated. Please check your internet connection.";
				return qf7;
			}
			catch (Exception ex)
			{
				YF.wy.Error("Error while validating the license", ex);
				QF qf8 = new QF();
				qf8.Status = SF.N;
				qf8.Message = "solreVan license cannot be validated. Please check your internet connection.";
				return qf8;
			}
			// Reached only when every check passed and more days remain than the warning window.
			// Attributes missing from the file become empty strings.
			QF qf9 = new QF();
			qf9.Status = SF.C;
			qf9.Message = string.Format("Thank you for activating your solreVan copy. The license will be expired on {0:MM/dd/yyyy}.", licenseValidator.ExpirationDate);
			QF qf10 = qf9;
			qf10.LicenseInfo = new KF
			{
				Email = (licenseValidator.LicenseAttributes.ContainsKey("Email") ? licenseValidator.LicenseAttributes["Email"] : string.Empty),
				Password = (licenseValidator.LicenseAttributes.ContainsKey("Password") ? licenseValidator.LicenseAttributes["Password"] : string.Empty),
				ActivationCode = (licenseValidator.LicenseAttributes.ContainsKey("ActivationCode") ? licenseValidator.LicenseAttributes["ActivationCode"] : string.Empty),
				ExpirationDate = licenseValidator.ExpirationDate,
				License = ((licenseValidator.LicenseType == Rhino.Licensing.LicenseType.Trial) ? JF.C : JF.B)
			};
			return qf9;
		}

		/// <summary>
		/// Asks the server whether this computer's activation code is still valid and returns its
		/// numeric code cast to ResultCode. Any exception is logged and LicenseValid is returned.
		/// </summary>
		private ResultCode ValidateActivationCode(string computerId, string activationCode)
		{
			ILicensingService licensingService = null;
			try
			{
				licensingService = this.CreateLicensingService();
				ValidateLicenseResponse validateLicenseResponse = (ValidateLicenseResponse)licensingService.Process(new ValidateLicenseRequest
				{
					ProductName = AssemblyUtils.ProductName,
					Application = AssemblyUtils.ProductName,
					ComputerID = computerId,
					ActivationCode = activationCode
				});
				return (ResultCode)validateLicenseResponse.ResultCode;
			}
			catch (Exception ex)
			{
				YF.wy.Error("Error while validating Activation Code.", ex);
			}
			finally
			{
				// The finally block releases the channel on both success and failure. The null
				// check covers the case where CreateLicensingService itself threw.
				bool flag = licensingService != null;
				if (flag)
				{
					((ICommunicationObject)licensingService).CloseOrAbort();
				}
			}
			return ResultCode.LicenseValid;
		}

		/// <summary>
		/// Requests a free license and maps the server's numeric result to an RF. Transport
		/// failures are split by type: a FaultException means the server answered with a fault
		/// (ServerError), and anything else is treated as a connection problem. The outer catch
		/// turns failures from file or registry writes into ServerError.
		/// </summary>
		public RF ActivateFreeLicense(string email, string password)
		{
			RF result2;
			try
			{
				Solrevan.WebServices.Licensing.Contracts.Responses.ActivateFreeLicenseResponse activateFreeLicense;
				try
				{
					activateFreeLicense = this.RequestFreeLicense(email, password);
				}
				catch (Exception ex)
				{
					YF.wy.Error("Error while validating the activation code", ex);
					bool flag = ex is FaultException;
					RF result;
					if (flag)
					{
						result = new RF
						{
							Code = ResultCode.ServerError,
							Message = "solreVan license cannot be validated. Please contact customer support."
						};
					}
					else
					{
						result = new RF
						{
							Code = ResultCode.CannotConnectToLicensingServer,
							Message = "solreVan license cannot be validated. Please check your internet connection."
						};
					}
					return result;
				}
				// For 200, 620 and 618, any license key returned is saved before the result is
				// mapped. Verification is then reloaded from the new file, and if the account is
				// verified, first-time use is cleared in both the registry and the property, so
				// later requests send IsFirstTimeUse false.
				bool flag2 = activateFreeLicense.ResultCode == 200 || activateFreeLicense.ResultCode == 620 || activateFreeLicense.ResultCode == 618;
				if (flag2)
				{
					bool flag3 = activateFreeLicense.LicenseKey != null;
					if (flag3)
					{
						File.WriteAllText(EB, activateFreeLicense.LicenseKey);
						this.LoadAccountVerification();
						bool isAccountVerified = this.IsAccountVerified;
						if (isAccountVerified)
						{
							AppUtils.SetRegistryValue("CategorySoftware\\Sybase\\solreVan", "FirstTimeUse", "False");
							this.IsFirstTimeUse = false;
						}
					}
				}
				// Server codes map one-to-one: 606 to PasswordNotMatched, 610 to AccountNotFound
				// with a registration hint, 616 and 617 to the registration errors, 618 to
				// registered-but-not-activated, and 620 to a new account. Any other code is
				// logged, including the server's exception message when there is one, and becomes
				// ServerError.
				switch (activateFreeLicense.ResultCode)
				{
				case 200:
					result2 = new RF
					{
						Code = ResultCode.Success
					};
					break;
				case 606:
					result2 = new RF
					{
						Code = ResultCode.PasswordNotMatched
					};
					break;
				case 610:
					result2 = new RF
					{
						Code = ResultCode.AccountNotFound,
						Message = "You need to register an account on"
					};
					break;
				case 617:
					result2 = new RF
					{
						Code = ResultCode.Registration_ErrorInvalidEmail
					};
					break;
				case 616:
					result2 = new RF
					{
						Code = ResultCode.Registration_ErrorInvalidPassword
					};
					break;
				case 618:
					result2 = new RF
					{
						Code = ResultCode.Registration_ErrorRegisteredButNotActivated
					};
					break;
				case 620:
					result2 = new RF
					{
						Code = ResultCode.Registration_SucceededRegisteringNewAccount
					};
					break;
				default:
					bool flag4 = activateFreeLicense.Exception != null;
					if (flag4)
					{
						YF.wy.Error(string.Concat(new string[]
						{
							"Error while validating the activation code(Server returned result code: ",
							activateFreeLicense.ResultCode.ToString(),
							" with the following message: ",
							activateFreeLicense.Exception.Message,
							"."
						}));
					}
					else
					{
						YF.wy.Error("Error while validating the activation code(Server returned result code: " + activateFreeLicense.ResultCode.ToString() + ".");
					}
					result2 = new RF
					{
						Code = ResultCode.ServerError,
						Message = "solreVan license cannot be validated. Please check your internet connection."
					};
					break;
				}
			}
			catch (Exception ex2)
			{
				YF.wy.Error("Error while starting solreVan", ex2);
				result2 = new RF
				{
					Code = ResultCode.ServerError,
					Message = "solreVan license cannot be activated. Please contact customer support."
				};
			}
			return result2;
		}

		/// <summary>
		/// Sends the machine id, product details, local user, OS, UTC time, machine name, IPv4
		/// address and the first-time flag. Exceptions are not caught here; they propagate to
		/// ActivateFreeLicense after the channel is released.
		/// </summary>
		private Solrevan.WebServices.Licensing.Contracts.Responses.ActivateFreeLicenseResponse RequestFreeLicense(string email, string password)
		{
			ILicensingService licensingService = null;
			Solrevan.WebServices.Licensing.Contracts.Responses.ActivateFreeLicenseResponse result;
			try
			{
				licensingService = this.CreateLicensingService();
				result = (Solrevan.WebServices.Licensing.Contracts.Responses.ActivateFreeLicenseResponse)licensingService.Process(new ActivateFreeLicenseRequest
				{
					ComputerID = this.ComputerId,
					Application = AssemblyUtils.ProductName,
					ProductName = AssemblyUtils.ProductName,
					ProductVersion = AssemblyUtils.Version.ToString(),
					Email = email,
					Password = password,
					Username = Environment.UserName,
					UserOSVersion = Environment.OSVersion.ToString(),
					UserDateTime = DateTime.UtcNow,
					UserMachineName = Environment.MachineName,
					UserIPAddress = this.GetIpAddress(),
					IsFirstTimeUse = this.IsFirstTimeUse
				});
			}
			finally
			{
				bool flag = licensingService != null;
				if (flag)
				{
					((ICommunicationObject)licensingService).CloseOrAbort();
				}
			}
			return result;
		}

		/// <summary>
		/// Like ActivateFreeLicense but for an activation code. It handles a larger set of server
		/// codes, and on success it re-checks the saved license locally before reporting Success.
		/// </summary>
		public OF ActivateProLicense(string activationCode, string email, string password, bool isAuthenticated = false)
		{
			OF result2;
			try
			{
				ActivateProductResponse activateProductResponse;
				try
				{
					activateProductResponse = this.RequestProductActivation(activationCode, email, password, isAuthenticated);
				}
				catch (Exception ex)
				{
					YF.wy.Error("Error while validating the activation code", ex);
					bool flag = ex is FaultException;
					OF result;
					if (flag)
					{
						result = new OF
						{
							Code = ResultCode.ServerError,
							Message = "solreVan license cannot be validated. Please contact customer support."
						};
					}
					else
					{
						result = new OF
						{
							Code = ResultCode.CannotConnectToLicensingServer,
							Message = "solreVan license cannot be validated. Please check your internet connection."
						};
					}
					return result;
				}
				bool flag2 = activateProductResponse.ResultCode == 200 || activateProductResponse.ResultCode == 620 || activateProductResponse.ResultCode == 618;
				if (flag2)
				{
					bool flag3 = activateProductResponse.LicenseKey != null;
					if (flag3)
					{
						File.WriteAllText(EB, activateProductResponse.LicenseKey);
						this.LoadAccountVerification();
						bool isAccountVerified = this.IsAccountVerified;
						if (isAccountVerified)
						{
							AppUtils.SetRegistryValue("CategorySoftware\\Sybase\\solreVan", "FirstTimeUse", "False");
							this.IsFirstTimeUse = false;
						}
					}
				}
				// Beyond the codes shared with the free path, 600, 602, 603, 608 and 613 map to
				// the activation-specific results. 613 also carries a message about needing the
				// associated account.
				switch (activateProductResponse.ResultCode)
				{
				case 200:
				{
					// On 200 the key is written and verified locally. An already expired license
					// returns LicenseExpired instead of Success; other validator failures reach
					// the outer catch as ServerError. The success message uses the expiry date
					// from the server's response.
					File.WriteAllText(EB, activateProductResponse.LicenseKey);
					Rhino.Licensing.LicenseValidator licenseValidator = new Rhino.Licensing.LicenseValidator(this.ReadPublicKey(), EB);
					try
					{
						licenseValidator.AssertValidLicense();
					}
					catch (Rhino.Licensing.LicenseExpiredException)
					{
						OF result3 = new OF
						{
							Code = ResultCode.LicenseExpired
						};
						result2 = result3;
						return result2;
					}
					result2 = new OF
					{
						Code = ResultCode.Success,
						Message = string.Format("Thank you for activating your solreVan copy. The license will be expired on {0:MM/dd/yyyy}.", activateProductResponse.ExpirationDate)
					};
					break;
				}
				case 606:
					result2 = new OF
					{
						Code = ResultCode.PasswordNotMatched
					};
					break;
				case 608:
					result2 = new OF
					{
						Code = ResultCode.LicenseExpired
					};
					break;
				case 610:
					result2 = new OF
					{
						Code = ResultCode.AccountNotFound,
						Message = "You need to register an account on"
					};
					break;
				case 617:
					result2 = new OF
					{
						Code = ResultCode.Registration_ErrorInvalidEmail
					};
					break;
				case 616:
					result2 = new OF
					{
						Code = ResultCode.Registration_ErrorInvalidPassword
					};
					break;
				case 618:
					result2 = new OF
					{
						Code = ResultCode.Registration_ErrorRegisteredButNotActivated
					};
					break;
				case 620:
					result2 = new OF
					{
						Code = ResultCode.Registration_SucceededRegisteringNewAccount
					};
					break;
				case 600:
					result2 = new OF
					{
						Code = ResultCode.ActivationCodeNotFound
					};
					break;
				case 602:
					result2 = new OF
					{
						Code = ResultCode.ExceedsInstallationLimit
					};
					break;
				case 603:
					result2 = new OF
					{
						Code = ResultCode.NeedAccountRegistrationToInstallAnotherCopy
					};
					break;
				case 613:
					result2 = new OF
					{
						Code = ResultCode.ActivationCodeHasBeenAssociatedWithAnotherAccount,
						Message = "You need to enter account which is associated with this activation code to activate solreVan on another machine."
					};
					break;
				default:
					bool flag4 = activateProductResponse.Exception != null;
					if (flag4)
					{
						YF.wy.Error(string.Concat(new string[]
						{
							"Error while validating the activation code(Server returned result code: ",
							activateProductResponse.ResultCode.ToString(),
							" with the following message: ",
							activateProductResponse.Exception.Message,
							"."
						}));
					}
					else
					{
						YF.wy.Error("Error while validating the activation code(Server returned result code: " + activateProductResponse.ResultCode.ToString() + ".");
					}
					result2 = new OF
					{
						Code = ResultCode.ServerError,
						Message = "solreVan license cannot be validated. Please check your internet connection."
					};
					break;
				}
			}
			catch (Exception ex2)
			{
				YF.wy.Error("solreVan license cannot be activated. Please contact customer support.", ex2);
				result2 = new OF
				{
					Code = ResultCode.ServerError,
					Message = "solreVan license cannot be activated. Please contact customer support."
				};
			}
			return result2;
		}

		/// <summary>
		/// Asks the server to release this computer's activation. Only on 200 is the local license
		/// file deleted, so a failed call leaves the machine licensed.
		/// </summary>
		public PF DeactivateLicense(string email, string activationCode)
		{
			PF result2;
			try
			{
				Solrevan.WebServices.Licensing.Contracts.Responses.ComputerDeactivationResponse computerDeactivation;
				try
				{
					computerDeactivation = this.RequestDeactivation(email, activationCode);
				}
				catch (Exception ex)
				{
					YF.wy.Error("Error while validating the activation code", ex);
					bool flag = ex is FaultException;
					PF result;
					if (flag)
					{
						result = new PF
						{
							Code = ResultCode.ServerError,
							Message = "solreVan license cannot be validated. Please contact customer support."
						};
					}
					else
					{
						result = new PF
						{
							Code = ResultCode.CannotConnectToLicensingServer,
							Message = "solreVan license cannot be deactivated. Please check your internet connection."
						};
					}
					return result;
				}
				int resultCode = computerDeactivation.ResultCode;
				// 604 maps to MissingComputerID and 611 to ProductActivationNotFound. Every other
				// non-200 code is logged and reported as ServerError.
				if (resultCode != 200)
				{
					if (resultCode != 604)
					{
						if (resultCode != 611)
						{
							YF.wy.Error(string.Concat(new string[]
							{
								"Error while deactivating Solrevan (Server returned result code: ",
								computerDeactivation.ResultCode.ToString(),
								" with the following message: ",
								computerDeactivation.Exception.Message,
								"."
							}));
							result2 = new PF
							{
								Code = ResultCode.ServerError,
								Message = "solreVan license cannot be deactivated. Please check your internet connection."
							};
						}
						else
						{
							result2 = new PF
							{
								Code = ResultCode.ProductActivationNotFound
							};
						}
					}
					else
					{
						result2 = new PF
						{
							Code = ResultCode.MissingComputerID
						};
					}
				}
				else
				{
					bool flag2 = File.Exists(EB);
					if (flag2)
					{
						File.Delete(EB);
					}
					result2 = new PF
					{
						Code = ResultCode.Success
					};
				}
			}
			catch (Exception ex2)
			{
				YF.wy.Error("Error while deactivating Solrevan", ex2);
				result2 = new PF
				{
					Code = ResultCode.ServerError,
					Message = "Error while deactivating Solrevan"
				};
			}
			return result2;
		}

		/// <summary>
		/// The request carries a fixed application name, this ComputerId and the activation code.
		/// </summary>
		private Solrevan.WebServices.Licensing.Contracts.Responses.ComputerDeactivationResponse RequestDeactivation(string email, string activationCode)
		{
			ILicensingService licensingService = null;
			Solrevan.WebServices.Licensing.Contracts.Responses.ComputerDeactivationResponse result;
			try
			{
				licensingService = this.CreateLicensingService();
				result = (Solrevan.WebServices.Licensing.Contracts.Responses.ComputerDeactivationResponse)licensingService.Process(new ComputerDeactivationRequest
				{
					Application = "solreVan",
					ComputerID = this.ComputerId,
					ActivationCode = activationCode
				});
			}
			finally
			{
				bool flag = licensingService != null;
				if (flag)
				{
					((ICommunicationObject)licensingService).CloseOrAbort();
				}
			}
			return result;
		}

		/// <summary>
		/// Best-effort usage tracking: every failure is logged and swallowed. IsProLicense is true
		/// only when a current license exists and its License is JF.B, so a missing or rejected
		/// license file reports false.
		/// </summary>
		public void SendUsageInfo(string eventName, string additionalInfo)
		{
			ILicensingService licensingService = null;
			try
			{
				licensingService = this.CreateLicensingService();
				KF kf = this.GetCurrentLicense();
				licensingService.Process(new TrackUsageRequest
				{
					TrackingID = this.GetTrackingId(),
					IsProLicense = (kf != null && kf.License == JF.B),
					Event = eventName,
					AdditionalInfo = additionalInfo,
					Application = "solreVan"
				});
			}
			catch (Exception ex)
			{
				YF.wy.Error("Error while tracking event", ex);
			}
			finally
			{
				bool flag = licensingService != null;
				if (flag)
				{
					((ICommunicationObject)licensingService).CloseOrAbort();
				}
			}
		}

		/// <summary>
		/// Exceptions from the service call are not caught and reach the caller after the channel
		/// is released. Only 500, 610, 618 and 800 are told apart; every other code, including
		/// unexpected ones, counts as Success.
		/// </summary>
		public ResultCode ResetPassword(string email)
		{
			ILicensingService licensingService = null;
			ResetCustomerPasswordResponse resetCustomerPasswordResponse;
			try
			{
				licensingService = this.CreateLicensingService();
				resetCustomerPasswordResponse = (ResetCustomerPasswordResponse)licensingService.Process(new ResetCustomerPasswordRequest
				{
					Application = AssemblyUtils.ProductName,
					Email = email
				});
			}
			finally
			{
				bool flag = licensingService != null;
				if (flag)
				{
					((ICommunicationObject)licensingService).CloseOrAbort();
				}
			}
			int resultCode = resetCustomerPasswordResponse.ResultCode;
			ResultCode result;
			if (resultCode != 500)
			{
				if (resultCode != 610)
				{
					if (resultCode != 618)
					{
						if (resultCode != 800)
						{
							result = ResultCode.Success;
						}
						else
						{
							result = ResultCode.ResendingEmail_ErrorSendingFailed;
						}
					}
					else
					{
						result = ResultCode.Registration_ErrorRegisteredButNotActivated;
					}
				}
				else
				{
					result = ResultCode.AccountNotFound;
				}
			}
			else
			{
				result = ResultCode.ServerError;
			}
			return result;
		}

		/// <summary>
		/// Runs synchronously despite its name, and uses exactly the same code mapping and
		/// exception behaviour as ResetPassword.
		/// </summary>
		public ResultCode SendActivationEmailAsync(string email)
		{
			ILicensingService licensingService = null;
			ResendActivationEmailResponse resendActivationEmailResponse;
			try
			{
				licensingService = this.CreateLicensingService();
				resendActivationEmailResponse = (ResendActivationEmailResponse)licensingService.Process(new ResendActivationEmailRequest
				{
					Application = AssemblyUtils.ProductName,
					Email = email
				});
			}
			finally
			{
				bool flag = licensingService != null;
				if (flag)
				{
					((ICommunicationObject)licensingService).CloseOrAbort();
				}
			}
			int resultCode = resendActivationEmailResponse.ResultCode;
			ResultCode result;
			if (resultCode != 500)
			{
				if (resultCode != 610)
				{
					if (resultCode != 618)
					{
						if (resultCode != 800)
						{
							result = ResultCode.Success;
						}
						else
						{
							result = ResultCode.ResendingEmail_ErrorSendingFailed;
						}
					}
					else
					{
						result = ResultCode.Registration_ErrorRegisteredButNotActivated;
					}
				}
				else
				{
					result = ResultCode.AccountNotFound;
				}
			}
			else
			{
				result = ResultCode.ServerError;
			}
			return result;
		}

		/// <summary>
		/// Concatenates the MAC address, the uppercased UUID tail and the volume serial, then
		/// caches the result in the static field. Each part falls back to an empty string on
		/// failure, so the id depends on which hardware queries succeed. If all three fail, the
		/// empty result is not cached and is recomputed on the next read.
		/// </summary>
		public string ComputerId
		{ get {
			bool flag = string.IsNullOrEmpty(YF.ComputerID);
			if (flag)
			{
				YF.ComputerID = this.GetMacAddress() + this.GetSystemUuid().ToUpper() + this.GetVolumeSerialNumber();
			}
			return YF.ComputerID;
		} }

		/// <summary>
		/// Returns the tracking GUID stored in the registry. On first use it creates and saves one,
		/// so later calls and later runs send the same id.
		/// </summary>
		private string GetTrackingId()
		{
			string text = this.ReadTrackingId();
			bool flag = string.IsNullOrEmpty(text);
			if (flag)
			{
				text = Guid.NewGuid().ToString();
				this.SaveTrackingId(text);
			}
			return text;
		}

		private string ReadTrackingId()
		{
			return AppUtils.GetRegistryValue("CategorySoftware\\Sybase\\solreVan", "TrackingID");
		}

		private void SaveTrackingId(string trackingId)
		{
			AppUtils.SetRegistryValue("CategorySoftware\\Sybase\\solreVan", "TrackingID", trackingId);
		}

		/// <summary>
		/// Reads license details without contacting the server and without comparing an activation
		/// code. An expired license still returns its info, because that exception is swallowed. It
		/// returns null when the file is missing, when a Subscription license belongs to another
		/// machine, or when validation fails for any other reason.
		/// </summary>
		public KF GetCurrentLicense()
		{
			bool flag = !File.Exists(EB);
			KF result;
			if (flag)
			{
				result = null;
			}
			else
			{
				string text = this.ReadPublicKey();
				Rhino.Licensing.LicenseValidator licenseValidator = new Rhino.Licensing.LicenseValidator(text, EB);
				try
				{
					licenseValidator.AssertValidLicense();
					bool flag2 = licenseValidator.LicenseType == Rhino.Licensing.LicenseType.Subscription;
					if (flag2)
					{
						bool flag3 = this.ComputerId != licenseValidator.LicenseAttributes["machinenameid"];
						if (flag3)
						{
							return null;
						}
					}
				}
				catch (Rhino.Licensing.LicenseExpiredException)
				{
				}
				catch (Exception ex)
				{
					YF.wy.Error("Error while validating the license", ex);
					result = null;
					return result;
				}
				result = new KF
				{
					Email = (licenseValidator.LicenseAttributes.ContainsKey("Email") ? licenseValidator.LicenseAttributes["Email"] : string.Empty),
					Password = (licenseValidator.LicenseAttributes.ContainsKey("Password") ? licenseValidator.LicenseAttributes["Password"] : string.Empty),
					ActivationCode = (licenseValidator.LicenseAttributes.ContainsKey("ActivationCode") ? licenseValidator.LicenseAttributes["ActivationCode"] : string.Empty),
					ExpirationDate = licenseValidator.ExpirationDate,
					License = ((licenseValidator.LicenseType == Rhino.Licensing.LicenseType.Trial) ? JF.C : JF.B)
				};
			}
			return result;
		}

		public bool IsAccountVerified
		{
			get
			{
				return this.isAccountVerified;
			}
			private set
			{
				this.isAccountVerified = value;
			}
		}

		public bool IsFirstTimeUse
		{
			get
			{
				return this.isFirstTimeUse;
			}
			private set
			{
				this.isFirstTimeUse = value;
			}
		}

		/// <summary>
		/// Deleting the file and reloading verification leaves IsAccountVerified false.
		/// IsFirstTimeUse and the registry flag are not changed.
		/// </summary>
		public void RevertToTheFree()
		{
			bool flag = File.Exists(EB);
			if (flag)
			{
				File.Delete(EB);
				this.LoadAccountVerification();
			}
		}

		/// <summary>
		/// Every call returns a new channel from SE.A(), and each caller releases it in its own
		/// finally block.
		/// </summary>
		private ILicensingService CreateLicensingService()
		{
			return SE.A();
		}

		/// <summary>
		/// Same payload as the free request plus the activation code and isAuthenticated, sent as
		/// an ActivateProductRequestV3. Exceptions propagate to ActivateProLicense.
		/// </summary>
		private ActivateProductResponse RequestProductActivation(string activationCode, string email, string password, bool isAuthenticated)
		{
			ILicensingService licensingService = null;
			ActivateProductResponse result;
			try
			{
				licensingService = this.CreateLicensingService();
				result = (ActivateProductResponse)licensingService.Process(new ActivateProductRequestV3
				{
					ComputerID = this.ComputerId,
					ProductName = AssemblyUtils.ProductName,
					ProductVersion = AssemblyUtils.Version.ToString(),
					Application = AssemblyUtils.ProductName,
					Email = email,
					Password = password,
					ActivationCode = activationCode,
					Username = Environment.UserName,
					UserOSVersion = Environment.OSVersion.ToString(),
					UserDateTime = DateTime.UtcNow,
					UserMachineName = Environment.MachineName,
					UserIPAddress = this.GetIpAddress(),
					IsAuthenticated = isAuthenticated,
					IsFirstTimeUse = this.IsFirstTimeUse
				});
			}
			finally
			{
				bool flag = licensingService != null;
				if (flag)
				{
					((ICommunicationObject)licensingService).CloseOrAbort();
				}
			}
			return result;
		}

		/// <summary>
		/// Loads the public key XML from an embedded resource. Every validator in this class is
		/// built from this key and the EB file.
		/// </summary>
		private string ReadPublicKey()
		{
			Stream manifestResourceStream = typeof(YF).Assembly.GetManifestResourceStream("A.LicensePublicKey.xml");
			string result;
			using (StreamReader streamReader = new StreamReader(manifestResourceStream))
			{
				result = streamReader.ReadToEnd();
			}
			return result;
		}

		/// <summary>
		/// Returns the first enumerated adapter's MacAddress. The loop stops once a value is held,
		/// or at the first adapter without a value, so the result is empty whenever the first
		/// adapter has none. Any WMI failure is logged and also gives an empty string.
		/// </summary>
		private string GetMacAddress()
		{
			string result;
			try
			{
				string text = string.Empty;
				using (ManagementClass managementClass = new ManagementClass("Win32_NetworkAdapterConfiguration"))
				{
					bool flag = managementClass != null;
					if (flag)
					{
						using (ManagementObjectCollection instances = managementClass.GetInstances())
						{
							bool flag2 = instances != null;
							if (flag2)
							{
								using (ManagementObjectCollection.ManagementObjectEnumerator enumerator = instances.GetEnumerator())
								{
									while (enumerator.MoveNext())
									{
										ManagementObject managementObject = (ManagementObject)enumerator.Current;
										bool flag3 = !(text == string.Empty);
										if (flag3)
										{
											break;
										}
										bool flag4 = managementObject.Properties["MacAddress"] == null || managementObject.Properties["MacAddress"].Value == null;
										if (flag4)
										{
											break;
										}
										text = managementObject.Properties["MacAddress"].Value.ToString();
									}
								}
							}
						}
					}
				}
				result = text;
			}
			catch (Exception ex)
			{
				YF.wy.Error("Error while getting Mac Address. Exception message = " + ex.Message, ex);
				result = string.Empty;
			}
			return result;
		}

		private string GetSystemUuid()
		{
			string text;
			try
			{
				string text2 = string.Empty;
				using (ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_ComputerSystemProduct"))
				{
					bool flag = managementObjectSearcher != null;
					if (flag)
					{
						using (ManagementObjectCollection managementObjectCollection = managementObjectSearcher.Get())
						{
							bool flag2 = managementObjectCollection != null;
							if (flag2)
							{
								using (ManagementObjectCollection.ManagementObjectEnumerator enumerator = managementObjectCollection.GetEnumerator())
								{
									while (enumerator.MoveNext())
									{
										ManagementObject currentObject = (ManagementObject)enumerator.Current;
										string propertyValue = this.GetPropertyValue(currentObject, "UUID");
										bool flag3 = propertyValue != string.Empty;
										if (flag3)
										{
											using (ManagementObjectSearcher managementObjectSearcher2 = new ManagementObjectSearcher("SELECT " + propertyValue + " FROM Win32_ComputerSystemProduct"))
											{
												bool flag4 = managementObjectSearcher2 == null;
												if (flag4)
												{
													break;
												}
												using (ManagementObjectCollection managementObjectCollection2 = managementObjectSearcher2.Get())
												{
													foreach (ManagementBaseObject baseObj in managementObjectCollection2)
													{
														ManagementObject currentObject2 = (ManagementObject)baseObj;
														text2 = this.GetPropertyValue(currentObject2, "UUID");
														bool flag5 = text2 != string.Empty;
														if (flag5)
														{
															break;
														}
													}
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
				// Keeps only the last 16 characters. For a 36-character UUID string, Substring(20,
				// 16) is used; anything of 16 characters or fewer is kept whole.
				text = ((text2.Length > 16) ? text2.Substring(text2.Length - 16, 16) : text2);
			}
			catch (Exception ex)
			{
				// A failure is logged and the UUID part of ComputerId becomes empty.
				YF.wy.Error("Error while getting system UUID. Exception message = " + ex.Message, ex);
				text = string.Empty;
			}
			return text;
		}

		/// <summary>
		/// Scans the object's properties for an exact, case-sensitive name match and returns that
		/// value as text. A missing object, an absent property, or a null value whose ToString
		/// throws all yield an empty string.
		/// </summary>
		private string GetPropertyValue(ManagementObject managementObject, string propertyName)
		{
			string result;
			try
			{
				bool flag = managementObject == null || managementObject.Properties == null;
				if (flag)
				{
					result = string.Empty;
				}
				else
				{
					PropertyDataCollection.PropertyDataEnumerator enumerator = managementObject.Properties.GetEnumerator();
					{
						while (enumerator.MoveNext())
						{
							PropertyData propertyData = enumerator.Current;
							bool flag2 = propertyData.Name == propertyName;
							if (flag2)
							{
								result = managementObject[propertyName].ToString();
								return result;
							}
						}
					}
					result = string.Empty;
				}
			}
			catch
			{
				result = string.Empty;
			}
			return result;
		}

		/// <summary>
		/// Takes the root of the first ready drive in DriveInfo.GetDrives order, then reads
		/// VolumeSerialNumber from the matching Win32_LogicalDisk instance. Any failure is logged
		/// and an empty string is returned.
		/// </summary>
		private string GetVolumeSerialNumber()
		{
			string result;
			try
			{
				string text = string.Empty;
				DriveInfo[] drives = DriveInfo.GetDrives();
				for (int i = 0; i < drives.Length; i++)
				{
					DriveInfo driveInfo = drives[i];
					bool isReady = driveInfo.IsReady;
					if (isReady)
					{
						text = driveInfo.RootDirectory.ToString();
						break;
					}
				}
				bool flag = text.EndsWith("\\");
				if (flag)
				{
					text = text.Substring(0, text.Length - 2);
				}
				string result2;
				using (ManagementObject managementObject = new ManagementObject("Win32_LogicalDisk.DeviceID=\"" + text + "\","))
				{
					managementObject.Get();
					result2 = managementObject["VolumeSerialNumber"].ToString();
				}
				result = result2;
			}
			catch (Exception ex)
			{
				YF.wy.Error("Error while get HDD serial number. Exception message: " + ex.Message, ex);
				result = string.Empty;
			}
			return result;
		}

		/// <summary>
		/// Returns the first IPv4 address of the local host. FirstOrDefault gives null when there
		/// is none, while a lookup exception gives an empty string.
		/// </summary>
		private string GetIpAddress()
		{
			string result;
			try
			{
				result = (from ip in Dns.GetHostEntry(Dns.GetHostName()).AddressList
				where ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork
				select ip.ToString()).FirstOrDefault<string>();
			}
			catch (Exception ex)
			{
				YF.wy.Error("GetHostName exception: " + ex.Message, ex);
				result = string.Empty;
			}
			return result;
		}

		/// <summary>
		/// Sets IsAccountVerified to false when the file is missing, expired, invalid, or belongs
		/// to another machine. Otherwise it uses the "verified" attribute: a missing attribute
		/// means true, and a present one goes through bool.TryParse, so "True" or "true" gives true
		/// while "yes" gives false.
		/// </summary>
		private void LoadAccountVerification()
		{
			bool flag = !File.Exists(EB);
			if (flag)
			{
				this.IsAccountVerified = false;
			}
			else
			{
				string text = this.ReadPublicKey();
				Rhino.Licensing.LicenseValidator licenseValidator = new Rhino.Licensing.LicenseValidator(text, EB);
				try
				{
					licenseValidator.AssertValidLicense();
					bool flag2 = true;
					bool flag3 = licenseValidator.LicenseType == Rhino.Licensing.LicenseType.Subscription;
					if (flag3)
					{
						bool flag4 = this.ComputerId != licenseValidator.LicenseAttributes["machinenameid"];
						if (flag4)
						{
							flag2 = false;
						}
					}
					bool flag5 = !flag2;
					if (flag5)
					{
						this.IsAccountVerified = false;
					}
					else
					{
						bool flag6 = licenseValidator.LicenseAttributes.ContainsKey("verified");
						if (flag6)
						{
							bool isAccountVerified = false;
							bool.TryParse(licenseValidator.LicenseAttributes["verified"], out isAccountVerified);
							this.IsAccountVerified = isAccountVerified;
						}
						else
						{
							this.IsAccountVerified = true;
						}
					}
				}
				catch (Rhino.Licensing.LicenseExpiredException)
				{
					this.IsAccountVerified = false;
				}
				catch (Exception ex)
				{
					YF.wy.Error("Error while validating license", ex);
					this.IsAccountVerified = false;
				}
			}
		}

		/// <summary>
		/// When the registry has no value, first-time use is the opposite of account verification
		/// and is written back as "True" or "False". An existing value counts as true only when it
		/// is exactly "True", so "true" reads as false.
		/// </summary>
		private void LoadFirstTimeUse()
		{
			string registryValue = AppUtils.GetRegistryValue("CategorySoftware\\Sybase\\solreVan", "FirstTimeUse");
			bool flag = string.IsNullOrEmpty(registryValue);
			if (flag)
			{
				this.IsFirstTimeUse = !this.IsAccountVerified;
				AppUtils.SetRegistryValue("CategorySoftware\\Sybase\\solreVan", "FirstTimeUse", this.IsFirstTimeUse ? "True" : "False");
			}
			else
			{
				bool flag2 = registryValue == "True";
				if (flag2)
				{
					this.IsFirstTimeUse = true;
				}
				else
				{
					this.IsFirstTimeUse = false;
				}
			}
		}
	}
}
