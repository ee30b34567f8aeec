// Stand-in for Xamarin.Essentials (Launcher, Share, Browser, PhoneDialer, Email, Android): what the other app would open, shown on the phone's screen as a line of text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Android.Host;

namespace Xamarin.Essentials
{
    public class ReadOnlyFile
    {
        public ReadOnlyFile(string fullPath)
        {
            FullPath = fullPath ?? throw new ArgumentNullException(nameof(fullPath));
        }

        public string FullPath { get; }

        public string FileName => Path.GetFileName(FullPath);

        /// <summary>The MIME type, from the file's extension.</summary>
        public string ContentType => Path.GetExtension(FullPath).ToLowerInvariant() switch
        {
            ".pdf" => "application/pdf",
            ".xlsx" => "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
            ".xml" => "text/xml",
            ".json" => "application/json",
            ".txt" => "text/plain",
            ".html" or ".htm" => "text/html",
            ".csv" => "text/csv",
            _ => "application/octet-stream",
        };

        /// <summary>The file must exist: it is handed to the other app through a content URI.</summary>
        internal string Describe()
        {
            if (!File.Exists(FullPath)) throw new FileNotFoundException("File not found", FullPath);
            return $"{FullPath} ({ContentType})";
        }
    }

    public class ShareFile : ReadOnlyFile
    {
        public ShareFile(string fullPath) : base(fullPath)
        {
        }
    }

    public class OpenFileRequest
    {
        public string Title { get; set; }

        public ReadOnlyFile File { get; set; }
    }

    public class ShareFileRequest
    {
        public string Title { get; set; }

        public ShareFile File { get; set; }
    }

    public static class Launcher
    {
        public static Task OpenAsync(string uri)
        {
            if (string.IsNullOrWhiteSpace(uri)) throw new ArgumentNullException(nameof(uri));
            return OpenAsync(new Uri(uri));
        }

        public static Task OpenAsync(Uri uri)
        {
            PhoneSystem.Show($"Open: {uri ?? throw new ArgumentNullException(nameof(uri))}");
            return Task.CompletedTask;
        }

        /// <summary>The "open with" chooser for the file.</summary>
        public static Task OpenAsync(OpenFileRequest request)
        {
            var file = request?.File ?? throw new ArgumentNullException(nameof(request));
            PhoneSystem.Show($"{request.Title ?? "Open with"}: open {file.Describe()}");
            return Task.CompletedTask;
        }
    }

    public static class Share
    {
        /// <summary>The share sheet for the file.</summary>
        public static Task RequestAsync(ShareFileRequest request)
        {
            var file = request?.File ?? throw new ArgumentNullException(nameof(request));
            PhoneSystem.Show($"{request.Title ?? "Share"}: share {file.Describe()}");
            return Task.CompletedTask;
        }
    }

    public static class Browser
    {
        public static Task<bool> OpenAsync(Uri uri)
        {
            PhoneSystem.Show($"Browser: {uri ?? throw new ArgumentNullException(nameof(uri))}");
            return Task.FromResult(true);
        }
    }

    public static class PhoneDialer
    {
        /// <summary>The dialler with the number filled in (the call is not placed).</summary>
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number)) throw new ArgumentNullException(nameof(number));
            PhoneSystem.Show($"Phone dialer: {number}");
        }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }

        public List<string> To { get; set; } = new List<string>();
    }

    public static class Email
    {
        /// <summary>The mail app's compose screen, filled in (nothing is sent).</summary>
        public static Task ComposeAsync(EmailMessage message)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));
            PhoneSystem.Show($"Email to {string.Join(", ", message.To)}: {message.Subject}");
            return Task.CompletedTask;
        }
    }
}
