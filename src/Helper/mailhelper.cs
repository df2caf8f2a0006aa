/*
 * Sends one HTML mail with a UTF-8 subject and body through a default SmtpClient, which takes its
 * host settings from application configuration.
 */
using System.Text;
using System.Net.Mail;

namespace WeldaZo.Helper
{
	public class MailHelper
	{

		public static void SendMail(string mailFrom, string mailTo, string subject, string body)
		{
			SmtpClient smtpMail = new SmtpClient();
			using (MailMessage message = new MailMessage(mailFrom, mailTo))
			{
				message.Body = body;
				message.IsBodyHtml = true;
				message.BodyEncoding = Encoding.UTF8;
				message.Subject = subject;
				message.SubjectEncoding = Encoding.UTF8;
				smtpMail.Send(message);
			}
		}
	}
}
