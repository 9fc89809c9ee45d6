/*
 * Exception that records which LicenseKeyValidation outcome failed in its settable Type property.
 */
using System;
using ExchangeCloudConnector.Helpers;

namespace ExchangeCloudConnector.Exceptions
{
	public class LicenseKeyException : ApplicationException
	{
		public LicenseKeyValidation Type { get; set; }
	}
}
