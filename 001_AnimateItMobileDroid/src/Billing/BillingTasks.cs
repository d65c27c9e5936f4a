/*
 * Opens Google Play billing connections and runs one-off purchase chores against them.
 * ConnectAsync waits until the service reports it is connected, then forwards the activity's
 * results to the billing handler. Purchase flows need that forwarding to complete. SyncPurchases
 * and ConsumeFullVersion each open their own connection, read owned products, update the app's
 * stored upgrade flag, and disconnect.
 */
using System;
using AnimateItMobile.Droid.UI.Helpers;
using System.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using Splat;
using Android.App;
using Android.Content;
using Xamarin.InAppBilling;

namespace AnimateItMobile.Droid.Billing
{
    public class BillingConnection
    {
        public static async Task<InAppBillingServiceConnection> ConnectAsync(ReactiveUIExtras.ReactiveAppCompatActivity activity)
        {
            var serviceConnection = await BasicConnect(
                activity, 
                "YOUR_GOOGLE_PLAY_LICENSE_KEY");

            // Every call adds another subscription to the activity's result stream.
            activity.ActivityResult.Subscribe(x =>
                serviceConnection.BillingHandler.HandleActivityResult(x.Item1, x.Item2, x.Item3));

            return serviceConnection;
        }

        static Task<InAppBillingServiceConnection> BasicConnect(Activity activity, string publicKey)
        {
            var serviceConnection = new InAppBillingServiceConnection(activity, publicKey);
            var connectedCompletion = new TaskCompletionSource<InAppBillingServiceConnection>();

            // The returned task completes only when OnConnected fires. If the service never
            // connects, awaiting callers wait indefinitely.
            serviceConnection.OnConnected += () => connectedCompletion.SetResult(serviceConnection);
            serviceConnection.Connect();

            return connectedCompletion.Task;
        }
    }

    public class BillingTasks
    {
        public const string FullVersionProductID = "feature_level_2";

        const string TestProductPrefix = "android.test.";

        public static bool IsTestingMode
        {
            // This is true only when the product ID uses the "android.test." prefix. With
            // "feature_level_2" it is false.
            get { return FullVersionProductID.StartsWith(TestProductPrefix); }
        }

        public static async Task SyncPurchases(ReactiveUIExtras.ReactiveAppCompatActivity activity)
        {
            var os = ((AnimationApp)activity.Application).ObfuscatedStorage;
            var serviceConnection = await BillingConnection.ConnectAsync(activity);

            var containsFullVersion = serviceConnection.BillingHandler.GetPurchases(ItemType.Product)
                .Any(x => x.ProductId.Equals(FullVersionProductID));

            // This overwrites the flag in both directions. A device with no full-version purchase
            // is set back to not upgraded.
            os.SetIsUpgraded(containsFullVersion);

            serviceConnection.Disconnect();
        }

        public static async Task ConsumeFullVersion(ReactiveUIExtras.ReactiveAppCompatActivity activity)
        {
            var os = ((AnimationApp)activity.Application).ObfuscatedStorage;
            var serviceConnection = await BillingConnection.ConnectAsync(activity);

            var fullVersion = serviceConnection.BillingHandler.GetPurchases(ItemType.Product)
                .FirstOrDefault(x => x.ProductId == FullVersionProductID);

            // When nothing is owned, the flag is left as it was and the connection is simply
            // closed.
            if (fullVersion != null)
            {
                serviceConnection.BillingHandler.ConsumePurchase(fullVersion);
                os.SetIsUpgraded(false);
            }

            serviceConnection.Disconnect();
        }
    }
}
