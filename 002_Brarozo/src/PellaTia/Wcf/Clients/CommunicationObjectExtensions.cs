namespace PellaTia.Wcf.Clients
{
	using System;
	using System.ServiceModel;

	internal static class CommunicationObjectExtensions
	{
		/// <summary>
		/// Closes the channel, or aborts it when it is faulted or closing fails.
		/// </summary>
		public static void CloseOrAbort(this ICommunicationObject communicationObject)
		{
			if (communicationObject.State == CommunicationState.Faulted)
			{
				communicationObject.Abort();
				return;
			}
			try
			{
				communicationObject.Close();
			}
			catch (Exception)
			{
				communicationObject.Abort();
			}
		}
	}
}
