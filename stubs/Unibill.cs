// Stand-in for the Unibill in-app purchase plug-in. Plain: there is no store, so every purchase fails unpaid and a
// restore finds nothing; only a test may pay for the next purchase, by setting TestReceipt.
using System;

namespace unibill
{
	public static class Unibiller
	{
		public static string TestReceipt;
		public static event Action<string, string> onPurchaseComplete;
		public static event Action onPurchaseFailed;
		public static event Action onTransactionsRestored;

		public static void initiatePurchase(string productId)
		{
			string receipt = TestReceipt;
			TestReceipt = null;
			if (receipt == null) onPurchaseFailed?.Invoke();
			else onPurchaseComplete?.Invoke(productId, receipt);
		}

		public static void restoreTransactions() { onTransactionsRestored?.Invoke(); }
	}
}
