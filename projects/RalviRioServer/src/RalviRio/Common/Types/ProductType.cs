namespace RalviRio.Common.Types
{
	/// <summary>
	/// Product kinds stored in a byte; Unknown is 3, although it is declared first.
	/// </summary>
	internal enum ProductType : byte
	{
		Unknown = 3,

		Server = 0,

		ServiceProviderEdition = 1,

		Home = 2,

		WebClient = 4,
	}
}
