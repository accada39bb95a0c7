// Stand-in for the Google Play billing plugin: purchase events, receipts and the item list; a purchase always fails and nothing here ever completes one, so everything stays unpaid.
using UnityEngine;
using System;
using System.Collections.Generic;

public static class GoogleIABAgent
{
	public static event Action<GoogleIABReceipt> OnPurchaseCompleted;
	public static event Action<string, string> OnPurchaseFailed;
	public static event Action<string> OnPurchaseCancelled;

	// Stands in for the store's purchase flow. There is no store here, so every purchase fails unpaid.
	public static void PurchaseProduct(string sku)
	{
		if (OnPurchaseFailed != null)
			OnPurchaseFailed(sku, "Billing is not available on this device.");
	}
}

public class GoogleIABReceipt
{
	public string sku;
}

[Serializable]
public class IABInventory
{
	public string sku;
}

public class IAB_Manager : MonoBehaviour
{
	public static IAB_Manager Instance;

	public List<IABInventory> Items = new List<IABInventory>();

	void Awake ()
	{
		Instance = this;
	}

	public IABInventory GetItem (string sku)
	{
		return Items.Find(Item => Item.sku == sku);
	}
}
