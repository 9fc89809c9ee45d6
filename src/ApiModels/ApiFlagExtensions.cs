/*
 * Converts the two-state ApiFlag to and from the single-letter form used in the XML protocol.
 */
namespace ExchangeCloudConnector.ApiModels
{
	public static class ApiFlagExtensions
	{
		public static string ToXmlString(this ApiFlag flag)
		{
			switch (flag)
			{
				case ApiFlag.Yes: return "Y";
				// Every value other than Yes, including undefined enum values, is written as "N".
				default: return "N";
			}
		}

		/// <summary>
		/// Never fails: null, "y", "N" and any other text all give No, and only the exact string
		/// "Y" gives Yes.
		/// </summary>
		public static ApiFlag TryParse(this string value)
		{
			switch (value)
			{
				case "Y": return ApiFlag.Yes;
				default: return ApiFlag.No;
			}
		}
	}
}
