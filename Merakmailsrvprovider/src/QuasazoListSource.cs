namespace Merakmailsrvprovider
{
	/// <summary>
	/// Where a mailing list takes its members from (the account property M_SendAllLists).
	/// </summary>
	public enum QuasazoListSource
	{
		Admins,
		All,
		Domain,
		DomainAdmins,
		ListFile,
		ODBC
	}
}
