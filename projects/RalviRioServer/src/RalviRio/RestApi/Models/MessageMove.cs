namespace RalviRio.RestApi.Models
{
	internal sealed class MessageMove
	{
		/// <summary>
		/// Superior folder of all messages
		/// </summary>
		public string TargetFolder
		{
			get;
			set;
		}
	}
}
