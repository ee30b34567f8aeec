/*
 * Handles file access on Android: asking for storage permission, opening files in other apps, and
 * exporting a file to a place the user picks. Exporting takes two steps. SaveFile stores the
 * source path and launches the system create-document picker. Later, when a CreateFileResult
 * broadcast arrives, OnReceive copies the file into the document the user chose. The path stored
 * by SaveFile is the only state the two steps share, so SaveFile must run before that broadcast is
 * handled.
 */
using Android;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Webkit;
using AndroidX.Core.Content;
using Java.IO;
using DalroNia.Droid.Permissions;
using DalroNia.Services;
using System;
using System.IO;
using Xamarin.Essentials;
using System.Threading.Tasks;

namespace DalroNia.Droid.Files
{
    public class FileService : BroadcastReceiver, IFileService
    {
        /// <summary>
        /// Captured once at construction; the dialog, the intents and the receiver registration all
        /// use this activity.
        /// </summary>
        private readonly Activity _activity;

        /// <summary>
        /// Set by SaveFile and read back by OnReceive; each SaveFile call overwrites it.
        /// </summary>
        private string _path;

        public FileService()
        {
            _activity = Platform.CurrentActivity;
            // Registration happens in the constructor, so the instance listens for results from
            // the moment it is created.
            ApplyIntentFilters();
        }

        void ApplyIntentFilters()
        {
            // Not exported, so only broadcasts from this app reach the receiver.
            ContextCompat.RegisterReceiver(_activity, this, new IntentFilter(Constants.CreateFileResult), ContextCompat.ReceiverNotExported);
        }

        /// <summary>
        /// Returns false at once when the permission is Disabled, or when the user answers No to
        /// the explanation dialog; otherwise it requests the permission and returns true only if
        /// the result is Granted.
        /// </summary>
        public async Task<bool> CheckReadWritePermission()
        {
            var status = await Xamarin.Essentials.Permissions.CheckStatusAsync<ReadWriteStoragePermission>();

            if (status == PermissionStatus.Disabled)
            {
                return false;
            }

            if (Xamarin.Essentials.Permissions.ShouldShowRationale<ReadWriteStoragePermission>() ||
                    status == PermissionStatus.Denied ||
                    status == PermissionStatus.Unknown)
            {
                var resultPrompt = await PromptUser();

                if (!resultPrompt)
                {
                    return false;
                }
            }

            // Also reached when the status is already Granted, and no dialog is shown in that
            // case.
            status = await Xamarin.Essentials.Permissions.RequestAsync<ReadWriteStoragePermission>();

            return status == PermissionStatus.Granted;
        }

        private Task<bool> PromptUser()
        {
            // The dialog callbacks complete this source, which turns the user's button choice into
            // an awaitable result.
            var completionSource = new TaskCompletionSource<bool>();

            var builder = new AlertDialog.Builder(_activity);
            builder.SetTitle("File access");
            builder.SetMessage("We need your permission to read and write data to your mobile device. Do you want to proceed?");
            // Dismissing the dialog without pressing a button (back, or a tap outside) cancels it,
            // which answers No.
            builder.SetPositiveButton("Yes", (s, e) => completionSource?.SetResult(true));
            builder.SetNegativeButton("No", (s, e) => completionSource?.SetResult(false));
            builder.Show().CancelEvent += (s, e) => completionSource?.SetResult(false);

            return completionSource.Task;
        }



        public FileStream GetExternalFileStream(string fileName)
        {
            // If fileName is already an absolute path, Path.Combine returns it unchanged and the
            // Downloads directory is ignored; OpenOrCreate creates an empty file when none exists.
            var filePath = System.IO.Path.Combine(_activity.GetExternalFilesDir(global::Android.OS.Environment.DirectoryDownloads).ToString(), fileName);

            return new FileStream(filePath, FileMode.OpenOrCreate);
        }

        public void DeleteFile(string fileName)
        {
            // Takes a full path that is not resolved against any directory; File.Delete does
            // nothing if the file is absent.
            System.IO.File.Delete(fileName);
        }

        public void SaveFile(string path, string type)
        {
            // OnReceive copies from this path once the user has picked a destination.
            _path = path;

            // Used only for its Name, which becomes the suggested title of the document.
            var file = new Java.IO.File(path);

            Intent intent = new Intent(Intent.ActionCreateDocument);
            intent.AddCategory(Intent.CategoryOpenable);
            intent.SetType(type);
            intent.PutExtra(Intent.ExtraTitle, file.Name);

            // ExtraInitialUri is available from API 26 (Oreo) onward.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                intent.PutExtra(global::Android.Provider.DocumentsContract.ExtraInitialUri, global::Android.Net.Uri.Parse("/Documents"));
            }

            // Nothing is copied here; the copy happens in OnReceive when the CreateFileResult
            // broadcast arrives.
            _activity.StartActivityForResult(intent, Constants.CREATE_FILE);
        }

        public void OpenFile(string filePath, string application)
        {
            // Wraps the path in a content URI, so the receiving app can read the file without
            // direct file access.
            global::Android.Net.Uri myUri = AndroidX.Core.Content.FileProvider.GetUriForFile(_activity, "com.pelrano.dalronia.fileprovider", new global::Java.IO.File(filePath));

            Intent viewIntent = new Intent(Intent.ActionView);

            viewIntent.SetDataAndType(myUri, application);
            // The grant flags give the chosen app temporary read and write access to the content
            // URI, and NoHistory keeps the viewer off the back stack.
            viewIntent.AddFlags(ActivityFlags.NoHistory);
            viewIntent.AddFlags(ActivityFlags.GrantReadUriPermission);
            viewIntent.AddFlags(ActivityFlags.GrantWriteUriPermission);

            // The chooser makes the user pick a viewer each time instead of using a default app.
            Intent newIntent = Intent.CreateChooser(viewIntent, "View File");
            newIntent.SetFlags(ActivityFlags.NewTask);

            _activity.StartActivity(newIntent);
        }

        public override void OnReceive(Context context, Intent intent)
        {
            // Only the create-file action is handled, and any other action is ignored.
            if (intent.Action == Constants.CreateFileResult)
            {
                string result = intent.GetStringExtra(Constants.ResultCode);
                
                // The comparison ignores case, so "Canceled" and "CANCELED" both return here
                // without writing anything.
                if (result.ToLower() == "canceled")
                {
                    return;
                }

                global::Android.Net.Uri uri = (global::Android.Net.Uri)intent.GetParcelableExtra(Constants.CreateFileUri);

                using ParcelFileDescriptor parcelFileDescriptor = Platform.CurrentActivity.ContentResolver.OpenFileDescriptor(uri, "w");
                using FileOutputStream fileOutputStream = new FileOutputStream(parcelFileDescriptor.FileDescriptor);

                // Reopens the source path that SaveFile stored.
                using var fileStream = GetExternalFileStream(_path);

                // Copies in chunks of 2048 bytes. For a 5000-byte file the reads return 2048,
                // 2048, 904 and then 0, which ends the loop.
                byte[] buffer = new byte[2048];
                int bytesRead;

                while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    fileOutputStream.Write(buffer, 0, bytesRead);
                }

                fileOutputStream.Close();
                parcelFileDescriptor.Close();
            }
        }
    }

    /// <summary>
    /// Adds nothing to FileProvider; it only provides a separate type of its own.
    /// </summary>
    public class GenericFileProvider : AndroidX.Core.Content.FileProvider
    {
    }
}
