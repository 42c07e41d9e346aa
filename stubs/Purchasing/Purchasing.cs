// Stand-in for Unity IAP, which cannot run here: it answers unpaid (products available, no price, no receipt; a purchase fails as PurchasingUnavailable; a restore answers false); only UnityPurchasing.TestSetProduct, a test's call, quotes a price or gives a receipt.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public enum FakeStoreUIMode { StandardUser }
	public enum AndroidStore { NotSpecified, SamsungApps }
	public enum SamsungAppsMode { AlwaysSucceed }
	public enum ProductType { NonConsumable }
	public enum PurchaseProcessingResult { Complete }
	public enum PurchaseFailureReason { PurchasingUnavailable }
	public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

	public class StandardPurchasingModule
	{
		public FakeStoreUIMode useFakeStoreUIMode;
		public AndroidStore androidStore = AndroidStore.NotSpecified;

		public static StandardPurchasingModule Instance()
		{
			return new StandardPurchasingModule();
		}
	}

	public static class MacAppStore
	{
		public const string Name = "MacAppStore";
	}

	public class IDs : IEnumerable
	{
		readonly Dictionary<string, string> mIds = new Dictionary<string, string>();

		public void Add(string id, string store)
		{
			mIds[store] = id;
		}

		public IEnumerator GetEnumerator()
		{
			return mIds.GetEnumerator();
		}
	}

	public interface IStoreConfiguration { }
	public interface IMicrosoftConfiguration : IStoreConfiguration { bool useMockBillingSystem { get; set; } }
	public interface IGooglePlayConfiguration : IStoreConfiguration { void SetPublicKey(string key); }
	public interface IAmazonConfiguration : IStoreConfiguration { void WriteSandboxJSON(List<ProductDefinition> products); }
	public interface ISamsungAppsConfiguration : IStoreConfiguration { void SetMode(SamsungAppsMode mode); }

	public class ConfigurationBuilder : IMicrosoftConfiguration, IGooglePlayConfiguration, IAmazonConfiguration, ISamsungAppsConfiguration
	{
		public readonly List<ProductDefinition> products = new List<ProductDefinition>();

		public static ConfigurationBuilder Instance(StandardPurchasingModule module)
		{
			return new ConfigurationBuilder();
		}

		// ストアの設定は受け取るだけ
		public T Configure<T>() where T : IStoreConfiguration
		{
			// These settings are taken and dropped here and change nothing; in Unity IAP they
			// configure the matching store.
			return (T)(object)this;
		}

		public bool useMockBillingSystem { get; set; }
		public void SetPublicKey(string key) { }
		public void WriteSandboxJSON(List<ProductDefinition> list) { }
		public void SetMode(SamsungAppsMode mode) { }

		public void AddProduct(string id, ProductType type, IDs storeIDs)
		{
			// The product type and the store IDs are ignored here, so storeSpecificId always
			// equals the id; in Unity IAP it is the ID given for the current store.
			products.Add(new ProductDefinition(id));
		}
	}

	public class ProductDefinition
	{
		public readonly string id;
		public readonly string storeSpecificId;

		public ProductDefinition(string id)
		{
			this.id = id;
			storeSpecificId = id;
		}
	}

	public class ProductMetadata
	{
		public string localizedTitle;
		public string localizedDescription;
		public string isoCurrencyCode;
		public decimal localizedPrice;
		public string localizedPriceString;
	}

	public class Product
	{
		public readonly ProductDefinition definition;
		public bool availableToPurchase { get { return true; } }
		public string transactionID { get { return null; } }

		public Product(ProductDefinition definition)
		{
			this.definition = definition;
		}

		// 価格とレシートはテストが TestSetProduct で与えたものだけ
		public ProductMetadata metadata
		{
			// Each read builds new metadata with only the price string set, so title, description,
			// currency and price stay empty or zero; Unity IAP fills them from the store.
			get { return new ProductMetadata { localizedPriceString = UnityPurchasing.TestEntry(definition.id, 0) }; }
		}

		public string receipt
		{
			get { return UnityPurchasing.TestEntry(definition.id, 1); }
		}

		public bool hasReceipt
		{
			get { return receipt != null; }
		}
	}

	public class ProductCollection
	{
		public Product[] all;
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct;
	}

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product item, PurchaseFailureReason r);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
	}

	public interface IStoreExtension { }

	public interface IExtensionProvider
	{
		T GetExtension<T>() where T : IStoreExtension;
	}

	public interface IAppleExtensions : IStoreExtension
	{
		void RegisterPurchaseDeferredListener(Action<Product> callback);
		void RestoreTransactions(Action<bool> callback);
	}

	public interface ISamsungAppsExtensions : IStoreExtension
	{
		void RestoreTransactions(Action<bool> callback);
	}

	public static class UnityPurchasing
	{
		static readonly Dictionary<string, string[]> sTestProducts = new Dictionary<string, string[]>();

		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			// OnInitialized runs before Initialize returns here; in Unity IAP it comes later, once
			// the store has answered.
			var store = new Store(listener, builder.products.ConvertAll(d => new Product(d)).ToArray());
			listener.OnInitialized(store, store);
		}

		// テスト専用: 商品に価格を付け、レシートを与える (null で取り消し)。課金の判定はこれ以外で変わらない。
		public static void TestSetProduct(string productId, string localizedPriceString, string receipt)
		{
			sTestProducts[productId] = new[] { localizedPriceString, receipt };
		}

		internal static string TestEntry(string productId, int index)
		{
			string[] entry;
			return sTestProducts.TryGetValue(productId, out entry) ? entry[index] : null;
		}

		class Store : IStoreController, IExtensionProvider, IAppleExtensions, ISamsungAppsExtensions
		{
			readonly IStoreListener mListener;

			public Store(IStoreListener listener, Product[] all)
			{
				mListener = listener;
				products = new ProductCollection { all = all };
			}

			public ProductCollection products { get; private set; }

			// 店がないので、購入は次のフレームに PurchasingUnavailable で失敗する
			public void InitiatePurchase(Product product)
			{
				new GameObject("PurchaseAnswer").AddComponent<PurchaseAnswer>().mAnswer =
					() => mListener.OnPurchaseFailed(product, PurchaseFailureReason.PurchasingUnavailable);
			}

			public T GetExtension<T>() where T : IStoreExtension
			{
				return (T)(object)this;
			}

			public void RegisterPurchaseDeferredListener(Action<Product> callback) { }

			public void RestoreTransactions(Action<bool> callback)
			{
				callback(false);
			}
		}
	}

	internal class PurchaseAnswer : MonoBehaviour
	{
		public Action mAnswer;

		void Update()
		{
			Destroy(gameObject);
			mAnswer();
		}
	}
}
