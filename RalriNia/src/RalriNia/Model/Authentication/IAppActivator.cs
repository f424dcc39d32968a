using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RalriNia.Model.Authentication
{
	/// <summary>
	/// Contract for checking the licence, renewing it and listing the tariffs.
	/// </summary>
	public interface IAppActivator
	{
		bool HasActivation();

		Task<string> RunUpdate();

		/// <summary>
		/// The last update started, or null when none was.
		/// </summary>
		Task<string> IsHasUpdates();

		DateTime GetExpirationDateTime();

		string GetLastDateTimeToString();

		bool ClearInfo();

		/// <summary>
		/// The tuple returns either the tariffs or an error message. prm is optional.
		/// </summary>
		Task<(List<JTariff> Tariffs, string ErrorMessage)> GetTariffs(Dictionary<string, string> prm = null);

		string GetURLKeySuccessfulPayment();
	}
}
