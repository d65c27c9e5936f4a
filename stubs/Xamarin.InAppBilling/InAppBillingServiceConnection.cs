// Stands in for Xamarin.InAppBilling's InAppBillingServiceConnection and InAppBillingHandler: connects at once, lists products with a price, reports only the purchases a test recorded, and answers every purchase request as cancelled.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Util;

namespace Xamarin.InAppBilling
{
	public delegate void OnConnectedDelegate();
	public delegate void OnProductPurchasedDelegate(int response, Purchase purchase, string purchaseData, string purchaseSignature);
	public delegate void BuyProductErrorDelegate(int responseCode, string sku);
	public delegate void InAppBillingProcessingErrorDelegate(string message);
	public delegate void OnProductPurchaseErrorDelegate(int responseCode, string sku);
	public delegate void OnUserCanceledDelegate();

	public class InAppBillingServiceConnection
	{
		/// <summary>
		/// publicKey would check the store's signatures; the stand-in has none to check.
		/// </summary>
		public InAppBillingServiceConnection(Activity activity, string publicKey)
		{
			BillingHandler = new InAppBillingHandler();
		}

		public event OnConnectedDelegate OnConnected;

		public InAppBillingHandler BillingHandler { get; private set; }

		/// <summary>
		/// Binds to the store. OnConnected follows on the calling thread's context, or at once
		/// when it has none.
		/// </summary>
		public void Connect()
		{
			var context = SynchronizationContext.Current;
			if (context != null)
				context.Post(_ => OnConnected?.Invoke(), null);
			else
				OnConnected?.Invoke();
		}

		/// <summary>
		/// The stand-in holds nothing open, so there is nothing to release.
		/// </summary>
		public void Disconnect()
		{
		}
	}

	public class InAppBillingHandler
	{
		const string Tag = "InAppBilling";

		internal InAppBillingHandler()
		{
		}

		public event OnProductPurchasedDelegate OnProductPurchased;
		public event BuyProductErrorDelegate BuyProductError;
		public event InAppBillingProcessingErrorDelegate InAppBillingProcesingError;
		public event OnProductPurchaseErrorDelegate OnProductPurchasedError;
		public event OnUserCanceledDelegate OnUserCanceled;

		public Task<IList<Product>> QueryInventoryAsync(IList<string> skuList, string itemType)
		{
			return Task.FromResult(Store.Query(skuList, itemType));
		}

		public IList<Purchase> GetPurchases(string itemType)
		{
			return Store.Owned(itemType);
		}

		/// <summary>
		/// The stand-in takes no payment: every purchase ends as cancelled by the user, and
		/// nothing is bought.
		/// </summary>
		public void BuyProduct(Product product)
		{
			Log.Info(Tag, "{0}", "Purchase of " + product.ProductId + " cancelled: no payment taken");
			OnUserCanceled?.Invoke();
		}

		public bool ConsumePurchase(Purchase purchase)
		{
			return Store.Consume(purchase);
		}

		/// <summary>
		/// The stand-in starts no purchase screen, so no result is its own; every result passed
		/// here is left alone.
		/// </summary>
		public void HandleActivityResult(int requestCode, Result resultCode, Intent data)
		{
		}
	}
}
