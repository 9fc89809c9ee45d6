/*
 * Forwards an error message with its exception to an NLog logger; Error is virtual so callers can
 * substitute it.
 */
using System;
using NLog;

namespace ExchangeCloudConnector.Helpers
{
    public class LoggerWrapper
    {
        private readonly Logger logger;

        public LoggerWrapper(Logger logger)
        {
            this.logger = logger;
        }

        public LoggerWrapper()
        {
            
        }

        public virtual void Error(string message, Exception exception)
        {
            logger.Error<Exception>(message, exception);
        }
    }
}
