namespace RalriNia.Model.Authentication
{
	/// <summary>
	/// The ways an activation can be obtained. The numbers are explicit and should stay stable.
	/// </summary>
	public enum ActivationType
	{
		AuthWebSite = 0,
		KeyLicense = 1,
		PromoCode = 2,
		SubscriptionWithAuthentication = 3,
		ActivationForOneMonth = 4,
		LicenseForDevice = 5,
		Subscription = 6,
		RegistrationKey = 7,
		IOS = 8,
		WEB = 9,
		ByButton = 10
	}
}
