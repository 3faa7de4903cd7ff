// Stand-in for the app store's in-app billing service (no store can be reached here): every purchase answers unpaid.
// Only a test's own call (ApproveNextPurchase, visible to Game.Tests alone) lets the next purchase be paid.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Game.Tests")]

namespace Billing {
	public static class InAppBilling {
		static int s_approved;

		internal static void ApproveNextPurchase() {
			s_approved++;
		}

		public static bool Purchase(string productId) {
			bool paid = s_approved > 0;
			if(paid) {
				s_approved--;
			}
			UnityEngine.Debug.Log("InAppBilling: " + productId + (paid ? " paid" : " unpaid"));
			return paid;
		}
	}
}
