namespace A
{
	using System.ServiceModel;
	using Solrevan.WebServices.Licensing.Contracts;

	/// <summary>
	/// Opens channels to the licence web service. The endpoint is App.config's client endpoint
	/// "LicensingService"; setting Address points the channels at another address (basic HTTP).
	/// </summary>
	internal static class SE
	{
		private static ChannelFactory<ILicensingService> factory;

		private static string factoryAddress;

		public static string Address { get; set; }

		public static ILicensingService A()
		{
			lock (typeof(SE))
			{
				if (factory == null || factoryAddress != Address)
				{
					factory = Address == null
						? new ChannelFactory<ILicensingService>("LicensingService")
						: new ChannelFactory<ILicensingService>(new BasicHttpBinding(), new EndpointAddress(Address));
					factoryAddress = Address;
				}
				return factory.CreateChannel();
			}
		}
	}
}
