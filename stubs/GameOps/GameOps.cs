// Stand-in for the GameOps SDK: analytics and attribution events are logged; the billing bridge (GameOpsExtras)
// is a store with no payment behind it: it lists the products asked for from its own catalogue and
// answers every purchase unpaid (the failure event). Only a test's own call (AnswerPaid) makes it
// answer paid.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class GameOps {
	public static void ReportEvent(string eventName, Dictionary<string, object> parameters) {
		Debug.Log("Analytics event " + eventName + " " + string.Join(", ", System.Linq.Enumerable.Select(parameters, p => p.Key + "=" + p.Value)));
	}

	public static void ReportAppsFlyerEvent(string eventName, string value) { Debug.Log("AppsFlyer event " + eventName + " " + value); }
}

public static class GameOpsExtras {
	public static class EventManager {
		public static event Action<string> IAPProductsInfoReceivedEvent;
		public static event Action<string> IAPProductsInfoErrorEvent;
		public static event Action<string> IAPMakePurchaseSucceededEvent;
		public static event Action<string> IAPMakePurchaseFailureEvent;
		public static event Action<string> IAPInitSucceededEvent;
		public static event Action<string> IAPInitFailureEvent;
		public static event Action<string> IAPConsumePurchaseFailureEvent;
		public static event Action<string> IAPConsumePurchaseSucceededEvent;

		// A new game (Engine.Reset) starts with no listeners and an unpaid store.
		static EventManager() {
			Engine.Cleared += () => {
				IAPProductsInfoReceivedEvent = IAPProductsInfoErrorEvent = IAPMakePurchaseSucceededEvent = IAPMakePurchaseFailureEvent = null;
				IAPInitSucceededEvent = IAPInitFailureEvent = IAPConsumePurchaseFailureEvent = IAPConsumePurchaseSucceededEvent = null;
				InAppPurchase.AnswerPaid(false);
			};
		}

		internal static void Raise(Func<Action<string>> handlers, string message) {
			Engine.Post(() => { Action<string> h = handlers(); if (h != null) h(message); });
		}

		internal static void ProductsInfo(string json, bool found) { Raise(() => found ? IAPProductsInfoReceivedEvent : IAPProductsInfoErrorEvent, json); }
		internal static void Purchase(string json, bool paid) { Raise(() => paid ? IAPMakePurchaseSucceededEvent : IAPMakePurchaseFailureEvent, json); }
		internal static void Consumed(string productId) { Raise(() => IAPConsumePurchaseSucceededEvent, productId); }
	}

	public static class InAppPurchase {
		static Dictionary<string, double> catalogue = new Dictionary<string, double> { { "gems_pack_1", 0.99 }, { "spins_pack_1", 0.99 } };
		static bool answerPaid;

		// For tests only: the store answers the next purchases paid.
		public static void AnswerPaid(bool paid) { answerPaid = paid; }

		public static void GetProductsInfo(string[] productIds, bool consumable) {
			var details = new Boomlagoon.JSON.JSONObject();
			foreach (string id in productIds) {
				if (!catalogue.ContainsKey(id)) continue;
				var product = new Boomlagoon.JSON.JSONObject();
				product.Add("productId", id);
				product.Add("title", id);
				product.Add("description", id);
				product.Add("price", "$" + catalogue[id].ToString("0.00", System.Globalization.CultureInfo.InvariantCulture));
				product.Add("priceNumber", catalogue[id]);
				product.Add("currencyCode", "USD");
				details.Add(id, product);
			}
			var info = new Boomlagoon.JSON.JSONObject();
			info.Add("details", details);
			EventManager.ProductsInfo(info.ToString(), true);
		}

		public static void MakePurchase(string productId) {
			var purchase = new Boomlagoon.JSON.JSONObject();
			purchase.Add("productId", productId);
			EventManager.Purchase(answerPaid ? purchase.ToString() : "Purchase of " + productId + " not paid", answerPaid);
		}

		public static void ConsumePurchase(string productId) { EventManager.Consumed(productId); }
	}
}
