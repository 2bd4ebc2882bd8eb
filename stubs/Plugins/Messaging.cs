// Stand-in for Xam.Plugins.Messaging (email only): each message sent becomes one file in the
// device folder's outbox, with its recipients, subject, attachments and body.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using AndroidStub;

namespace Plugin.Messaging
{
    public interface IEmailMessage
    {
        IReadOnlyList<string> Recipients { get; }
        string Subject { get; }
        string Message { get; }
        IReadOnlyList<string> Attachments { get; }
    }

    public interface IEmailTask
    {
        bool CanSendEmail { get; }
        void SendEmail(IEmailMessage email);
    }

    public interface IMessaging
    {
        IEmailTask EmailMessenger { get; }
    }

    public static class CrossMessaging
    {
        public static IMessaging Current { get; } = new OutboxMessaging();
    }

    public class EmailMessageBuilder
    {
        private readonly EmailMessage _email = new EmailMessage();

        public EmailMessageBuilder To(string to)
        {
            _email.RecipientList.Add(to);
            return this;
        }

        public EmailMessageBuilder Subject(string subject)
        {
            _email.Subject = subject;
            return this;
        }

        public EmailMessageBuilder Body(string body)
        {
            _email.Message = body;
            return this;
        }

        public EmailMessageBuilder WithAttachment(string filePath, string contentType)
        {
            _email.AttachmentList.Add(filePath);
            return this;
        }

        public IEmailMessage Build() => _email;

        private class EmailMessage : IEmailMessage
        {
            public readonly List<string> RecipientList = new List<string>();
            public readonly List<string> AttachmentList = new List<string>();
            public IReadOnlyList<string> Recipients => RecipientList;
            public string Subject { get; set; } = string.Empty;
            public string Message { get; set; } = string.Empty;
            public IReadOnlyList<string> Attachments => AttachmentList;
        }
    }

    internal class OutboxMessaging : IMessaging, IEmailTask
    {
        public IEmailTask EmailMessenger => this;

        /// <summary>
        /// Always true in this stub. The plug-in answers whether the device can send email at all.
        /// </summary>
        public bool CanSendEmail => true;

        public void SendEmail(IEmailMessage email)
        {
            var text = new StringBuilder();
            text.AppendLine("To: " + string.Join(", ", email.Recipients));
            text.AppendLine("Subject: " + email.Subject);
            foreach (var a in email.Attachments)
                text.AppendLine("Attachment: " + a + (File.Exists(a) ? "" : " (missing)"));
            text.AppendLine();
            text.Append(email.Message);
            var name = DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + "-" + Guid.NewGuid().ToString("N").Substring(0, 6) + ".txt";
            File.WriteAllText(Path.Combine(DeviceStorage.Folder("outbox"), name), text.ToString());
        }
    }
}
