/*
 * Holds a licence key together with its activation code, both settable.
 */
using System;

namespace SeltaLin.DataObjects
{
	public class ApplicationId
	{
		public string Key
		{
			get;
			set;
		}

		public string ActivationCode
		{
			get;
			set;
		}

		public ApplicationId()
		{
		}
	}
}
