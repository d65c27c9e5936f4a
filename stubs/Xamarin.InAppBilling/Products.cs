// Stands in for Xamarin.InAppBilling's Product, Purchase and ItemType: what the store sells and what the user owns.
namespace Xamarin.InAppBilling
{
	public static class ItemType
	{
		public const string Product = "inapp";
	}

	public class Product
	{
		public string ProductId { get; set; }
		public string Type { get; set; }
		public string Title { get; set; }
		public string Price { get; set; }
	}

	public class Purchase
	{
		public string ProductId { get; set; }
		public string PurchaseToken { get; set; }
	}
}
