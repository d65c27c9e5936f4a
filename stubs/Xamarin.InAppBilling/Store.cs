// Stands in for the Google Play store behind Xamarin.InAppBilling: its product list and the purchases the user owns, which only a test's own call adds to.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.InAppBilling
{
	/// <summary>
	/// Process-wide store state, as the device's one Play account has it.
	/// </summary>
	static class Store
	{
		const string StandInPrice = "$1.99";

		static readonly object _lock = new object();
		static readonly Dictionary<string, Product> _products = new Dictionary<string, Product>();
		static readonly List<Tuple<string, Purchase>> _owned = new List<Tuple<string, Purchase>>();

		/// <summary>
		/// The product for each SKU asked for; a SKU the store has not seen before is listed at
		/// the stand-in's price.
		/// </summary>
		internal static IList<Product> Query(IList<string> skus, string itemType)
		{
			lock (_lock)
			{
				var result = new List<Product>();
				foreach (var sku in skus)
				{
					Product product;
					if (!_products.TryGetValue(sku, out product))
					{
						product = new Product { ProductId = sku, Type = itemType, Title = sku, Price = StandInPrice };
						_products.Add(sku, product);
					}
					result.Add(product);
				}
				return result;
			}
		}

		internal static IList<Purchase> Owned(string itemType)
		{
			lock (_lock)
				return _owned.Where(x => x.Item1 == itemType).Select(x => x.Item2).ToList();
		}

		internal static bool Consume(Purchase purchase)
		{
			lock (_lock)
				return _owned.RemoveAll(x => x.Item2.PurchaseToken == purchase.PurchaseToken) > 0;
		}

		internal static void Add(string sku, string itemType)
		{
			lock (_lock)
				_owned.Add(Tuple.Create(itemType, new Purchase { ProductId = sku, PurchaseToken = Guid.NewGuid().ToString() }));
		}

		internal static void Clear()
		{
			lock (_lock)
				_owned.Clear();
		}
	}

	/// <summary>
	/// For tests only: nothing in the app or the device console calls this.
	/// </summary>
	public static class InAppBillingTestHooks
	{
		/// <summary>
		/// Makes the user own the product, as if it had been bought and paid for; GetPurchases
		/// reports it from then on.
		/// </summary>
		public static void RecordPurchase(string sku)
		{
			Store.Add(sku, ItemType.Product);
		}

		/// <summary>Forgets every recorded purchase, so the next test starts unpaid.</summary>
		public static void ForgetPurchases()
		{
			Store.Clear();
		}
	}
}
