/*
 * Wraps one Google Play billing connection for an activity, so that the activity can show the
 * full-version price and start its purchase. The constructor connects in the background, hooks
 * purchase and error events, and then loads the product list for the full-version ID. Only after
 * that does it post onConnected back to the calling synchronization context. The price and
 * purchase methods have no effect until that point, and a successful purchase sets the app's
 * stored upgrade flag. Dispose may run before the connection finishes.
 */
using System;
using System.Linq;
using System.Threading;
using AnimateItMobile.Droid.UI.Helpers;
using AnimateItMobile.Droid.ReactiveUIExtras;
using Android.App;
using Android.Content;
using Android.Runtime;
using Xamarin.InAppBilling;

namespace AnimateItMobile.Droid.Billing
{
    public class BillingApi : IDisposable
    {
        InAppBillingServiceConnection connection;
        System.Collections.Generic.IList<Product> availableProducts;
        bool isDisposed;

        public BillingApi(ReactiveAppCompatActivity activity, Action onConnected)
        {
            var os = ((AnimationApp)activity.Application).ObfuscatedStorage;
            // This is captured here because the continuations below do not run on the caller's
            // context. The constructor must be called where SynchronizationContext.Current is set,
            // or the Post call below has no context to use.
            var callingContext = SynchronizationContext.Current;
            BillingConnection.ConnectAsync(activity)
                .ContinueWith(task =>
                {
                    connection = task.Result;

                    // Dispose ran before the connection finished, so it could not disconnect then.
                    // The connection is closed here instead, and no handlers or inventory query
                    // are set up.
                    if (isDisposed)
                    {
                        connection.Disconnect();
                        return;
                    }

                    connection.BillingHandler.OnProductPurchased += (response, purchase, data, signature) =>
                    {
                        // Only the full-version product sets the upgrade flag. Other product IDs
                        // are ignored.
                        if (purchase.ProductId.Equals(BillingTasks.FullVersionProductID))
                        {
                            os.SetIsUpgraded(true);
                        }
                    };

                    connection.BillingHandler.BuyProductError += (s, e) =>
                    {
                        Console.WriteLine("BILLING: BuyProductError");
                        Console.WriteLine(e.ToString());
                    };

                    connection.BillingHandler.InAppBillingProcesingError += (s) =>
                    {
                        Console.WriteLine("BILLING: InAppBillingProcesingError");
                        Console.WriteLine(s);
                    };

                    connection.BillingHandler.OnProductPurchasedError += (s, e) =>
                    {
                        Console.WriteLine("BILLING: OnProductPurchasedError");
                        Console.WriteLine(e.ToString());
                    };

                    // The queried ID is the same literal as BillingTasks.FullVersionProductID.
                    connection.BillingHandler.QueryInventoryAsync(new[] { "feature_level_2" }.ToList(), ItemType.Product)
                        .ContinueWith(task2 =>
                        {
                            // The list is only set after connection has been assigned, so a
                            // non-null list means connection is usable.
                            availableProducts = task2.Result;

                            callingContext.Post(state => onConnected(), null);
                        });
                });
        }

        public void Dispose()
        {
            isDisposed = true;
            if (connection != null)
            {
                connection.Disconnect();
            }
        }

        public string GetFullVersionText()
        {
            var product = GetFullVersionProduct();

            // This returns the store's price string, or "" while products are still loading or
            // when the product is missing.
            return null == product ? "" : product.Price;
        }

        public void PurchaseFullVersion()
        {
            var product = GetFullVersionProduct();
            // Before onConnected fires, or when the product is absent, this silently does nothing.
            if (null != product)
            {
                connection.BillingHandler.BuyProduct(product);
            }
        }

        Product GetFullVersionProduct()
        {
            // This returns null both before the inventory query finishes and when the returned
            // list lacks the full-version ID.
            if (null == availableProducts || !availableProducts.Any(x => x.ProductId.Equals(BillingTasks.FullVersionProductID)))
            {
                return null;
            }

            return availableProducts.First(x => x.ProductId.Equals(BillingTasks.FullVersionProductID));
        }
    }
}
