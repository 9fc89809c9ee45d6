/*
 * Outcomes of a license check; only Valid and ValidDemo let API requests proceed.
 */
namespace ExchangeCloudConnector.Helpers
{
    public enum LicenseKeyValidation
    {
        Invalid,
        DemoExpired,
        Valid,
        ValidDemo
    }
}
