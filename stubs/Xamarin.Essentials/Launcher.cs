// Stand-in for Xamarin.Essentials Launcher, Email and Share: there is no browser, mail app or share sheet, so each prints what it was asked to open (a shared file by its path).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static Task OpenAsync(string uri)
        {
            if (string.IsNullOrWhiteSpace(uri))
                throw new ArgumentNullException(nameof(uri));
            return OpenAsync(new Uri(uri));
        }

        public static Task OpenAsync(Uri uri)
        {
            if (uri == null)
                throw new ArgumentNullException(nameof(uri));
            Console.WriteLine("[Launcher] open " + uri.AbsoluteUri);
            return Task.CompletedTask;
        }
    }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            // A null message throws here; Xamarin.Essentials opens an empty draft instead.
            if (message == null)
                throw new ArgumentNullException(nameof(message));
            Console.WriteLine("[Email] compose to: " + string.Join(", ", message.To ?? new List<string>()));
            Console.WriteLine("[Email] subject: " + message.Subject);
            Console.WriteLine("[Email] body:");
            Console.WriteLine(message.Body);
            return Task.CompletedTask;
        }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }

        public string Body { get; set; }

        public List<string> To { get; set; } = new List<string>();
    }

    public static class Share
    {
        public static Task RequestAsync(ShareTextRequest request)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));
            Console.WriteLine("[Share] " + request.Title + ": " + request.Text);
            return Task.CompletedTask;
        }

        public static Task RequestAsync(ShareFileRequest request)
        {
            if (request?.File == null)
                throw new ArgumentNullException(nameof(request));
            Console.WriteLine("[Share] " + request.Title + ": file " + request.File.FullPath);
            return Task.CompletedTask;
        }
    }

    public class ShareFileRequest
    {
        public string Title { get; set; }

        public ShareFile File { get; set; }
    }

    public class ShareFile
    {
        public ShareFile(string fullPath)
        {
            FullPath = fullPath ?? throw new ArgumentNullException(nameof(fullPath));
        }

        public string FullPath { get; }
    }

    public class ShareTextRequest
    {
        public string Text { get; set; }

        public string Title { get; set; }
    }
}
