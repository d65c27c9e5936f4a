/*
 * Keeps the upgrade flag in default shared preferences as a salted SHA-256 digest of the app GUID
 * instead of a plain boolean. It also mirrors the flag in a BehaviorSubject so observers learn of
 * changes. The constructor loads the stored state into the subject, and SetIsUpgraded writes the
 * preference first and then pushes the new value.
 */
using Android.App;
using Android.Content;
using Android.Preferences;
using AnimateItMobile.Core;
using AnimateItMobile.Droid.UI.Activities;
using ReactiveUI;
using System;
using System.Reactive.Subjects;
using System.Security.Cryptography;
using System.Text;

namespace AnimateItMobile.Droid.UI.Helpers
{
    public class ObfuscatedStorage
    {
        private static readonly Guid AppId = new Guid("8a7bfd86-b75b-4879-81bb-0407dc4a7cc0");
        private const string UpgradeActivationKey = "80580e";

        private string androidId;
        private ISharedPreferences preferences;
        /// <summary>
        /// Starts as false and is corrected in the constructor, so every subscriber receives a
        /// current value as soon as it subscribes.
        /// </summary>
        private BehaviorSubject<bool> isUpgraded = new BehaviorSubject<bool>(false);

        public ObfuscatedStorage(Context context)
        {
            preferences = PreferenceManager.GetDefaultSharedPreferences(context);
            androidId = Android.Provider.Settings.Secure.AndroidId ?? "";
            isUpgraded.OnNext(GetIsUpgraded());
        }

        public IDisposable ObserveIsUpgraded(Activity activity, Action<bool> handler)
        {
            // Each value is passed to the activity's UI thread before the handler sees it.
            return isUpgraded.Subscribe(val => activity.RunOnUiThread(() => handler(val)));
        }

        public bool GetIsUpgraded()
        {
            var expectedValue = HashObfuscate(AppId.ToString());
            // A missing key reads as an empty string, which never matches the 44-character Base64
            // digest, so a missing key means not upgraded.
            return preferences.GetString(UpgradeActivationKey, "").Equals(expectedValue);
        }

        public void SetIsUpgraded(bool newIsUpgraded)
        {
            if (!newIsUpgraded)
            {
                var edit = preferences.Edit();
                edit.Remove(UpgradeActivationKey);
                // Commit writes synchronously, so a later GetIsUpgraded already sees the change.
                edit.Commit();
            }
            else
            {
                var hashed = HashObfuscate(AppId.ToString());
                var edit = preferences.Edit();
                edit.PutString(UpgradeActivationKey, hashed);
                edit.Commit();
            }

            isUpgraded.OnNext(newIsUpgraded);
        }

        private string HashObfuscate(string value)
        {
            // The result is the Base64 of SHA-256 over the UTF-8 bytes of androidId followed by
            // the GUID text.
            var salted = androidId + value;

            var bytes = Encoding.UTF8.GetBytes(salted);
            var hash = SHA256.Create().ComputeHash(bytes);
            return Convert.ToBase64String(hash);
        }
    }
}
