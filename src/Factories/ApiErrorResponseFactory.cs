/*
 * Builds the ErrorResult objects that controllers return as XML. Each builder sets a ResultCode,
 * sets a RoomBookingError only for application errors, and fills DebugInfo with whatever context
 * it has. BuildExceptionResponse picks among the private date, calendar and generic builders by
 * exception type, while the other public builders cover fixed cases such as missing parameters,
 * conflicts, unknown bookings and license failures. Every public builder is virtual, so a subclass
 * can replace any single response.
 */
using System;
using ExchangeCloudConnector.ApiModels;
using ExchangeCloudConnector.Exceptions;
using ExchangeCloudConnector.Helpers;

namespace ExchangeCloudConnector.Factories
{
    public class ApiErrorResponseFactory
    {
		public virtual ErrorResult BuildUnknownErrorResponse()
		{
			return new ErrorResult
			{
				ResultCode = ApiStatusCode.UnknownError,
				DebugInfo = new DebugInfo
				{
					Desc = "An unexpected and unknown error occured"
				}
			};
		}

		public virtual ErrorResult BuildCommandNotFoundErrorResponse()
		{
			return new ErrorResult
			{
				ResultCode = ApiStatusCode.ApplicationError,
				BookingError = RoomBookingError.CommandNotFound,
				DebugInfo = new DebugInfo
				{
					Desc = "Command Not Found",
				}
			};
		}

		public virtual ErrorResult BuildMissingParamResponse(string command, string method, string information)
		{
			return new ErrorResult
			{
				ResultCode = ApiStatusCode.ApplicationError,
				BookingError = RoomBookingError.MissingParameter,
				DebugInfo = new DebugInfo
				{
					Command = command,
					Method = method,
					Info = information,
					Desc = "Missing Parameter(s)",
				}
			};
		}

    	/// <summary>
    	/// Checks run in order: first an exact DateFormatException type match, which a subclass of
    	/// it would not pass; then CalendarAccessException or any subclass, such as
    	/// ExchangeUserNotFoundException; anything else becomes UnknownError.
    	/// </summary>
    	public virtual ErrorResult BuildExceptionResponse(Exception exception, UrlParameterRoute route, string action)
		{
			if (exception.GetType() == typeof (DateFormatException))
			{	
				return DateErrorResult(exception, route, action);
			}

			if (typeof (CalendarAccessException).IsInstanceOfType(exception))
			{
				return CalendarErrorResult(exception, route, action);
			}

			return new ErrorResult
			{
				ResultCode = ApiStatusCode.UnknownError,
				DebugInfo = BuildDebugInfo(exception, action, route)
			};
		}

		/// <summary>
		/// Passing null for both exception and route leaves Desc and Command empty, so only Method
		/// identifies the action.
		/// </summary>
		public virtual ErrorResult BuildBookingConflictResult(string method)
		{
			return new ErrorResult
			{
				ResultCode = ApiStatusCode.ApplicationError,
				BookingError = RoomBookingError.Conflict,
				DebugInfo = BuildDebugInfo(null, method, null)
			};
		}

		private ErrorResult CalendarErrorResult(Exception exception, UrlParameterRoute route, string action)
		{
			return new ErrorResult
			{
				ResultCode = ApiStatusCode.ApplicationError,
				BookingError = RoomBookingError.FailedToOpenCalendar,
				DebugInfo = BuildDebugInfo(exception, action, route)
			};
		}

		/// <summary>
		/// Command is taken from the route only when its key is exactly "command"; with a null
		/// route or another key it stays null, and a null exception leaves Desc null.
		/// </summary>
		private static DebugInfo BuildDebugInfo(Exception exception, string action, UrlParameterRoute route)
		{
			return new DebugInfo
			{
				Command = route != null && route.UrlKey == "command" ? route.UrlValue : null,
				Method = action,
				Desc = exception != null ? exception.Message : null
			};
		}

		private ErrorResult DateErrorResult(Exception exception, UrlParameterRoute route , string method)
		{
			return new ErrorResult
			{
				ResultCode = ApiStatusCode.ApplicationError,
				BookingError = RoomBookingError.IncorrectDate,
				DebugInfo = BuildDebugInfo(exception, method, route)
			};
		}

        public virtual ErrorResult BuildUnknownBookingResponse(string bookingId)
		{
			return new ErrorResult
			{
				ResultCode = ApiStatusCode.ApplicationError,
				BookingError = RoomBookingError.UnknownBooking,
				DebugInfo = new DebugInfo
				{
					Desc = "Booking was not found with ID: " + bookingId
				}
			};
		}

		/// <summary>
		/// Only Invalid and DemoExpired produce a result, and neither sets a BookingError; any
		/// other value, including a valid one, falls through to ArgumentOutOfRangeException.
		/// </summary>
		public virtual ErrorResult BuildLicenseErrorResult(LicenseKeyValidation invalid)
		{
			switch (invalid)
			{
				case LicenseKeyValidation.Invalid:				
					return new ErrorResult
					{
						ResultCode = ApiStatusCode.ApplicationError,
						DebugInfo = new DebugInfo()
						{
							Desc = "RoomWizard Synchronization Software's license key entered in configuration file is invalid",
							Info = "License Key Invalid"
						}
					};
				case LicenseKeyValidation.DemoExpired:
					return new ErrorResult
					{
						ResultCode = ApiStatusCode.ApplicationError,
						DebugInfo = new DebugInfo()
						{
							Desc = "The demo period has expired. Please go to http://store.vendor.example to purchase a license key.",
							Info = "Demo Expired"
						}
					};
			}

			throw new ArgumentOutOfRangeException("invalid");
		}
    }
}
