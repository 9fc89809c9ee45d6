/*
 * Registers configuration, logging and Exchange service objects in the global container at
 * startup.
 */
using System;
using System.Configuration;
using ExchangeCloudConnector.Helpers;
using Microsoft.Exchange.WebServices.Data;
using NLog;
using StructureMap;

namespace ExchangeCloudConnector.Config
{
	public static class InjectionContextConfigurator
	{
		public static void SetupContext()
		{
			// This registration must come before the GetInstance call below. The lambda reads the
			// section from the config file; "as" yields null if the section is missing or of
			// another type.
			ObjectFactory.Configure(c => c
				.For<SiteConfiguration>()
				.Use(x => ConfigurationManager.GetSection("siteConfiguration") as SiteConfiguration)
				);

			ObjectFactory.Configure(c => c
				.For<LoggerWrapper>()
				.Use(x => new LoggerWrapper(LogManager.GetLogger("Global"))));

			var configuration = ObjectFactory.GetInstance<SiteConfiguration>();
			ExchangeVersion version;
			// A null, empty or unrecognised version string falls back to Exchange2007_SP1.
			if (!Enum.TryParse(configuration.ExchangeVersion, out version))
			{
				version = ExchangeVersion.Exchange2007_SP1;
			}

			// The service and its credentials are built once, from the configuration as it stood
			// at startup. Registering this single instance means every resolution shares it.
			var exchangeService = new ExchangeService(version) { Credentials = new WebCredentials(configuration.UserName, configuration.Password) };

			ObjectFactory.Configure(c => c
				.For<ExchangeService>()
				.Use(exchangeService));

			ObjectFactory.Configure(c => c
				.For<IExchangeService>()
				.Use<ExchangeServiceWrapper>());
		}
	}
}
