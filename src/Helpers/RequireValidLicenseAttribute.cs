/*
 * MVC action filter that replaces the action result with an XML license error unless the license
 * validates. The last result and its time are cached in a shared ApplicationState. The license is
 * rechecked only when that cached result is missing or not Valid, or is at least a day old.
 */
using System;
using System.Web.Mvc;
using ExchangeCloudConnector.Factories;
using MvcContrib.ActionResults;

namespace ExchangeCloudConnector.Helpers
{
    public class RequireValidLicenseAttribute : ActionFilterAttribute
    {
        private ApplicationState applicationState;
        private readonly LicenseKeyValidator licenseKeyValidator;
        private readonly ApiErrorResponseFactory apiErrorResponseFactory;

        /// <summary>
        /// Attributes applied in markup are built through this parameterless constructor, so it
        /// pulls each dependency from the StructureMap container. The other constructor takes them
        /// directly.
        /// </summary>
        public RequireValidLicenseAttribute()
        {
            applicationState = StructureMap.ObjectFactory.GetInstance<ApplicationState>();
            apiErrorResponseFactory = StructureMap.ObjectFactory.GetInstance<ApiErrorResponseFactory>();
            licenseKeyValidator = StructureMap.ObjectFactory.GetInstance<LicenseKeyValidator>();
        }

        public RequireValidLicenseAttribute(ApplicationState applicationState,
                                            LicenseKeyValidator licenseKeyValidator,
                                            ApiErrorResponseFactory apiErrorResponseFactory)
        {
            this.applicationState = applicationState;
            this.licenseKeyValidator = licenseKeyValidator;
            this.apiErrorResponseFactory = apiErrorResponseFactory;
        }

        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            // Only a cached Valid result skips the check, so a cached ValidDemo is rechecked on
            // every request. The Value read depends on the date being stored whenever the result
            // is Valid, which the paired assignments below guarantee.
            if (applicationState.LastLicenseValidationResult == null ||
                applicationState.LastLicenseValidationResult != LicenseKeyValidation.Valid ||
                applicationState.LastLicenseValidationDate.Value <= DateTime.Now.AddDays(-1))
            {
                var licenseStatus = licenseKeyValidator.ValidateLicenseConfiguration();

                if (licenseStatus != LicenseKeyValidation.Valid && licenseStatus != LicenseKeyValidation.ValidDemo)
                {
                    filterContext.Result = new XmlResult(apiErrorResponseFactory.BuildLicenseErrorResult(licenseStatus));
                }

                // Both values are stored even when validation fails. A failing license is
                // therefore checked again on the next request, while a Valid one is reused for a
                // day.
                applicationState.LastLicenseValidationDate = DateTime.Now;
                applicationState.LastLicenseValidationResult = licenseStatus;
            }
        }
    }
}
