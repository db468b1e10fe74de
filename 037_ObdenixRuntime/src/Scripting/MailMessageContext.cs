/*
 * Immutable holder for one mail message's timestamp, sender, subject and body as strings, set only
 * through the constructor.
 */
namespace Obdenix.Runtime.Scripting
{
	public class MailMessageContext
	{
		public string Timestamp { get; }

		public string From { get; }

		public string Subject { get; }

		public string Body { get; }

		public MailMessageContext(string timestamp, string from, string subject, string body)
		{
			Timestamp = timestamp;
			From = from;
			Subject = subject;
			Body = body;
		}
	}
}
