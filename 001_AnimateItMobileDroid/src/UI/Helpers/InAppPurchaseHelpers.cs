/*
 * Connects screens to the upgrade state held on the application object: reading it, watching it,
 * and opening the buy page when the upgrade is missing. HandlePromotions keeps purchases in step
 * by syncing at once and again on each billing purchases-updated broadcast, until the given
 * lifetime ends.
 */
using Android.App;
using Android.Content;
using AnimateItMobile.Core;
using AnimateItMobile.Droid.Billing;
using AnimateItMobile.Droid.ReactiveUIExtras;
using AnimateItMobile.Droid.UI.Activities;
using Microsoft.Azure.Mobile.Analytics;
using System;
using TwistedOak.Util;

namespace AnimateItMobile.Droid.UI.Helpers
{
    public static class InAppPurchaseHelpers
    {
        /// <summary>
        /// Returns true when it opened the buy page, so callers should continue only on false. The
        /// tag names the event sent to analytics.
        /// </summary>
        public static bool ShowBuyPageIfNeeded(Activity currentActivity, string analyticsTag)
        {
            if (((AnimationApp)currentActivity.Application).ObfuscatedStorage.GetIsUpgraded())
                return false;
            ShowBuyUpgradeActivity(currentActivity, analyticsTag);
            return true;
        }

        public static bool GetIsUpgraded(Activity currentActivity)
        {
            return ((AnimationApp)currentActivity.Application).ObfuscatedStorage.GetIsUpgraded();
        }

        public static void OnIsUpgradedChanged(this Activity currentActivity, Action<bool> handler)
        {
            ((AnimationApp)currentActivity.Application).ObfuscatedStorage.ObserveIsUpgraded(currentActivity, handler);
        }

        private static void ShowBuyUpgradeActivity(Activity currentActivity, string analyticsTag)
        {
            var intent = new Intent(currentActivity, typeof(BuyUpgradeActivity));
            currentActivity.StartActivity(intent);
            Analytics.TrackEvent(analyticsTag);
        }

        public static void HandlePromotions(ReactiveAppCompatActivity activity, Lifetime lifetime)
        {
            // This first sync covers purchases made while no receiver was registered.
            BillingTasks.SyncPurchases(activity);

            var br = new DelegateBroadcastReceiver((ctx, intent) => BillingTasks.SyncPurchases(activity));
            var filter = new IntentFilter("com.android.vending.billing.PURCHASES_UPDATED");
            activity.RegisterReceiver(br, filter);
            // Unregistering when the lifetime ends keeps the receiver, which captures the
            // activity, from outliving it.
            lifetime.WhenDead(() => activity.UnregisterReceiver(br));
        }

        /// <summary>
        /// Wraps a lambda as a BroadcastReceiver so the registration can capture the activity.
        /// </summary>
        class DelegateBroadcastReceiver : BroadcastReceiver
        {
            private Action<Context, Intent> handler;

            public DelegateBroadcastReceiver(Action<Context, Intent> handler)
            {
                this.handler = handler;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                handler(context, intent);
            }
        }
    }
}
