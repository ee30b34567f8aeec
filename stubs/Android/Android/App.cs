// Stand-in for Mono.Android (Android.App): Activity with its lifecycle callbacks, Application.Context, AlertDialog, [Activity], Result.
using System;
using System.Linq;
using System.Reflection;
using Android.Bluetooth;
using Android.Content;
using Android.Content.PM;
using Android.Host;
using Android.OS;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1,
        FirstUser = 1,
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string RoundIcon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; } = ScreenOrientation.Unspecified;
        public bool Exported { get; set; }
    }

    public class Activity : Context
    {
        private ScreenOrientation _requestedOrientation;

        public Activity()
        {
            _requestedOrientation = GetType().GetCustomAttribute<ActivityAttribute>()?.ScreenOrientation ?? ScreenOrientation.Unspecified;
        }

        /// <summary>The intent that started this activity.</summary>
        public Intent Intent { get; set; }

        public bool IsFinishing { get; private set; }

        public ScreenOrientation RequestedOrientation
        {
            get => _requestedOrientation;
            set
            {
                if (_requestedOrientation == value) return;
                _requestedOrientation = value;
                Xamarin.Forms.Forms.OnOrientationChanged(this);
                PhoneSystem.RaiseChanged();
            }
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        /// <summary>The default finishes the activity.</summary>
        public virtual void OnBackPressed()
        {
            Finish();
        }

        public void Finish()
        {
            if (IsFinishing) return;
            IsFinishing = true;
            PhoneSystem.FinishActivity(this);
        }

        /// <summary>
        /// Starts a system activity whose answer comes back later through OnActivityResult, on the main thread:
        /// BluetoothAdapter.ActionRequestEnable (the "turn on Bluetooth" prompt) and Intent.ActionCreateDocument (the
        /// save-file picker). Anything else: ActivityNotFoundException.
        /// </summary>
        public void StartActivityForResult(Intent intent, int requestCode)
        {
            switch (intent?.Action)
            {
                case BluetoothAdapter.ActionRequestEnable:
                    BluetoothAdapter.Radio.RequestEnable(this, requestCode);
                    break;
                case Intent.ActionCreateDocument:
                    ContentResolver.PickDocument(this, intent, requestCode);
                    break;
                default:
                    throw new ActivityNotFoundException($"No Activity found to handle {intent}");
            }
        }

        /// <summary>Asks the user for runtime permissions; the answers arrive through OnRequestPermissionsResult.</summary>
        public void RequestPermissions(string[] permissions, int requestCode)
            => RuntimePermissions.Request(this, permissions, requestCode);

        /// <summary>True once the user has denied the permission, until they deny it a second time.</summary>
        public bool ShouldShowRequestPermissionRationale(string permission)
            => RuntimePermissions.ShouldShowRationale(permission);

        internal void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);

        internal void PerformBackPressed() => OnBackPressed();

        /// <summary>Delivers a result on the main thread, unless the activity has finished meanwhile.</summary>
        internal void DeliverResult(int requestCode, Result resultCode, Intent data)
            => PhoneSystem.Post(() => { if (!IsFinishing) OnActivityResult(requestCode, resultCode, data); });

        internal void DeliverPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
            => PhoneSystem.Post(() => { if (!IsFinishing) OnRequestPermissionsResult(requestCode, permissions, grantResults); });
    }

    public class Application : Context
    {
        /// <summary>The application's context.</summary>
        public static Context Context { get; } = new Application();
    }

    public class AlertDialog : Java.Lang.Object
    {
        private AlertDialog()
        {
        }

        /// <summary>Raised when the dialog is closed without a button (back).</summary>
        public event EventHandler CancelEvent;

        public class Builder : Java.Lang.Object
        {
            private string _title;
            private string _message;
            private (string text, EventHandler<DialogClickEventArgs> handler)? _positive;
            private (string text, EventHandler<DialogClickEventArgs> handler)? _negative;

            public Builder(Context context)
            {
            }

            public Builder SetTitle(string title)
            {
                _title = title;
                return this;
            }

            public Builder SetMessage(string message)
            {
                _message = message;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                _positive = (text, handler);
                return this;
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                _negative = (text, handler);
                return this;
            }

            /// <summary>Shows the dialog on the phone; a button press runs its handler, back raises CancelEvent, on the main thread.</summary>
            public AlertDialog Show()
            {
                var dialog = new AlertDialog();
                var negative = _negative;
                var positive = _positive;
                // Android lays the negative button out to the left of the positive one.
                var buttons = new[] { negative?.text, positive?.text }.Where(b => b != null).ToArray();
                PhoneSystem.Ask(_title, _message, true, buttons).ContinueWith(answer =>
                {
                    if (answer.Result == null)
                    {
                        PhoneSystem.Post(() => dialog.CancelEvent?.Invoke(dialog, EventArgs.Empty));
                        return;
                    }

                    var pressedPositive = positive != null && answer.Result == positive.Value.text;
                    var chosen = pressedPositive ? positive : negative;
                    var which = pressedPositive ? -1 : -2;
                    if (chosen?.handler != null)
                    {
                        PhoneSystem.Post(() => chosen.Value.handler(dialog, new DialogClickEventArgs(which)));
                    }
                });
                return dialog;
            }
        }
    }
}
