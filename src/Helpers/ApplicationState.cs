/*
 * Typed access to three values kept in ASP.NET application state: whether autodiscovery finished,
 * and the last license check's result and time. They are shared by every request and user for the
 * application's lifetime. They are only reachable while HttpContext.Current is set.
 */
using System;
using System.Web;

namespace ExchangeCloudConnector.Helpers
{
    public class ApplicationState
    {
        public virtual bool AutoDiscoverCompleted
        {
            get
            {
                // An unset or non-bool entry reads as false.
                var value = HttpContext.Current.Application["AutoDiscoverCompleted"] as bool?;
                return value.HasValue && value.Value == true;
            }
            set
            {
                HttpContext.Current.Application["AutoDiscoverCompleted"] = value;
            }
        }

        public virtual LicenseKeyValidation? LastLicenseValidationResult
        {
            get
            {
                // The nullable getters return null when the entry is unset or holds another type.
                return HttpContext.Current.Application["LastLicenseValidationResult"] as LicenseKeyValidation?;
            }
            set
            {
                HttpContext.Current.Application["LastLicenseValidationResult"] = value;
            }
        }

        public virtual DateTime? LastLicenseValidationDate
        {
            get
            {
                return HttpContext.Current.Application["LastLicenseValidationDate"] as DateTime?;
            }
            set
            {
                HttpContext.Current.Application["LastLicenseValidationDate"] = value;
            }
        }
    }
}
