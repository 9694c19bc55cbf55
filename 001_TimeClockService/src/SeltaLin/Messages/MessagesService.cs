/*
 * Fixed message texts for errors and licensing outcomes; LicensingService compares a server reply
 * with ValidKey to decide whether a key passes, so that text must match the server's reply
 * exactly.
 */
namespace SeltaLin.Messages
{
	public static class MessagesService
	{
		public static string SeeLog = "Some error occured. See log.";
		public static string ExceededMaximumNumberRegistrations = "You have exceeded maximum number of registrations.";
		public static string InvalidKey = "Invalid Key.";
		public static string KeyIsCorrupted = "Key is corrupted.";
		public static string ValidKey = "Valid Key.";
		public static string SuccessfullyRegistered = "Application successfully registered.";
		public static string InvalidActivationCode = "Invalid Activation code.";

	}
}
