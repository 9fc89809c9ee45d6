/*
 * Plain holder that groups a mailbox address with its contact record and phone numbers.
 */
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeCloudConnector.Models
{
    public class ExchangeUser
    {
        public EmailAddress Mailbox { get; set; }
        public Contact Contact { get; set; }
        public PhoneNumberDictionary PhoneNumbers { get; set; }
    }
}
