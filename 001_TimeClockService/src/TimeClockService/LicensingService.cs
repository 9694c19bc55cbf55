/*
 * Client for a remote licence key service over WCF: it checks an encoded application ID, requests
 * an activation code, and offers a local format check for one key block. Both remote operations
 * first fetch an access token with GetToken, then build their request through PrepareRequest,
 * which assigns a new RequestId, the client tag and the token and places an encrypted token header
 * on the channel. A reply is accepted only when its CorrelationId matches that RequestId, and the
 * machine's hardware ID is encrypted with Crypto and sent with each key request.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using SeltaLin.Messages;
using System.ServiceModel;
using TimeClockServiceManager.ServiceLicenseKey;
using System.ServiceModel.Channels;
using TimeClockServiceManager.Services;

namespace TimeClockService
{
	public class LicensingService : ILicensingService
	{
		/// <summary>
		/// A single proxy serves every call, and all calls share the token and client tag fields.
		/// </summary>
		private readonly ServiceLicenseKeyClient _Client;
		private const string WEBSERVICE_URL = "http://licenses.example/licenseservice/ServiceImplementation/ServiceLicenseKey.svc";
		private string _AccessToken;
		private string _ClientTag;

		public LicensingService()
		{
			// No transport or message security; the second argument enables reliable sessions.
			WSHttpBinding uriBinding = new WSHttpBinding(SecurityMode.None, true);
			EndpointAddress address = new EndpointAddress(WEBSERVICE_URL);

			_Client = new ServiceLicenseKeyClient(uriBinding, address);
		}

		/// <summary>
		/// Returns true only when the server acknowledges Success and its message equals
		/// MessagesService.ValidKey. isResponseValid reports Success regardless of the message, so
		/// a successful reply saying the key is invalid gives false with isResponseValid true. Any
		/// exception, including an empty argument or a Failure acknowledgement, becomes false with
		/// its text in responseMessage.
		/// </summary>
		public bool CheckKey(string encodedAppId, ref bool isResponseValid, out string responseMessage)
		{
			isResponseValid = false;

			try
			{
				if (string.IsNullOrEmpty(encodedAppId))
				{
					throw new ArgumentNullException("Parameter [encodedAppId] cannot be null!");
				}

				GetToken();

				TimeClockServiceManager.Protector.Crypto crypt = new TimeClockServiceManager.Protector.Crypto();

				string hardwareId = HelperHardwareId.GetHardwareId();

				KeyRequest req = PrepareRequest<KeyRequest>(new KeyRequest());
				req.Criteria = new LicenseKeyCriteria() { EncodedApplicationId = encodedAppId, HardwareId = crypt.EncryptString(hardwareId) };
				req.Action = "CheckKey";

				KeyResponse resp = _Client.SetLicenseKey(req);

				if (!Correlate(req, resp))
				{
					throw new Exception("RequestId and CorrelationId do not match.");
				}

				if (resp.Acknowledge == AcknowledgeType.Failure)
				{
					throw new Exception(resp.Message);
				}

				responseMessage = resp.Message;
				isResponseValid = resp.Acknowledge == AcknowledgeType.Success;
				
				return (resp.Acknowledge == AcknowledgeType.Success && resp.Message == MessagesService.ValidKey);
			}
			catch(Exception ex)
			{
				responseMessage = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// Runs CheckKey on the thread pool and discards its message and validity flag.
		/// </summary>
		public Task<bool> CheckKeyAsync(string encodedAppId)
		{
			return Task.Run(() =>
			{
				bool isResponseValid = false;
				string responseMessage;
				return CheckKey(encodedAppId, ref isResponseValid, out responseMessage);
			});
		}

		/// <summary>
		/// Asks the licence server for the activation code of a key on this machine; null when the
		/// server refuses it. Throws when the server cannot be reached.
		/// </summary>
		public Task<string> ActivationKeyAsync(string key)
		{
			return Task.Run(() =>
			{
				GetToken();

				TimeClockServiceManager.Protector.Crypto crypt = new TimeClockServiceManager.Protector.Crypto();

				KeyRequest req = PrepareRequest<KeyRequest>(new KeyRequest());
				req.Criteria = new LicenseKeyCriteria() { Key = key, HardwareId = crypt.EncryptString(HelperHardwareId.GetHardwareId()) };
				req.Action = "ActivationKey";

				KeyResponse resp = _Client.GetLicenseKey(req);

				// An uncorrelated reply or a non-Success acknowledgement gives null; token or
				// network errors throw and fault the task.
				if (!Correlate(req, resp) || resp.Acknowledge != AcknowledgeType.Success)
				{
					return null;
				}

				return resp.ActivationCode;
			});
		}

		/// <summary>
		/// The check that needs no network: the fourth block of a key is four letters or digits.
		/// </summary>
		public bool CheckKeyLocal(string fourthBlockKey)
		{
			// For example, "A1B2" passes, while "A1B", "A1-2" and null fail.
			return fourthBlockKey != null && fourthBlockKey.Length == 4 && fourthBlockKey.All(char.IsLetterOrDigit);
		}

		/// <summary>
		/// Gets the token.
		/// </summary>
		private void GetToken()
		{
			// Set before PrepareRequest so the token request carries the tag; that request also
			// carries whatever _AccessToken held before, which is null on the first call.
			_ClientTag = "CLIENT_TAG_PLACEHOLDER";
			TokenRequest request = PrepareRequest<TokenRequest>(new TokenRequest());

			TokenResponse resp = _Client.GetToken(request);

			if (!Correlate(request, resp))
			{
				throw new Exception("RequestId and CorrelationId do not match.");
			}

			if (resp.Acknowledge == AcknowledgeType.Failure)
			{
				throw new Exception(resp.Message);
			}

			// Stored for the next PrepareRequest, so the key request built right after GetToken
			// carries this token.
			_AccessToken = resp.AccessToken;
		}

		private T PrepareRequest<T>(T request) where T : RequestBase
		{
			// Correlate later compares this fresh GUID with the reply's CorrelationId.
			request.RequestId = Guid.NewGuid().ToString();
			request.ClientTag = _ClientTag;
			request.AccessToken = _AccessToken;
			FillHeader();

			return request;
		}

		private void FillHeader()
		{
			// The scope makes this proxy's channel the current OperationContext, so the header
			// goes out with the next call on it; earlier headers are cleared first so only one
			// SecurityService header is sent.
			OperationContextScope scope = new OperationContextScope(_Client.InnerChannel);
			TimeClockServiceManager.Protector.Crypto crypt = new TimeClockServiceManager.Protector.Crypto();
			MessageHeader header = MessageHeader.CreateHeader("SecurityService", "HandPunchLicensing", crypt.EncryptString(_AccessToken));

			OperationContext.Current.OutgoingMessageHeaders.Clear();
			OperationContext.Current.OutgoingMessageHeaders.Add(header);
		}

		private bool Correlate(RequestBase request, ResponseBase response)
		{
			return (request.RequestId == response.CorrelationId);
		}
	}
}
