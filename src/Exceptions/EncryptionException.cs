/*
 * Application exception for encryption failures, built from a message alone or from a message with
 * its inner cause.
 */
namespace ExchangeCloudConnector.Exceptions
{
    public class EncryptionException : System.ApplicationException
    {
        public EncryptionException(string message) : base(message)
        {
        }

        public EncryptionException(string message, System.Exception cause) : base(message, cause)
        {
        }
    }
}
