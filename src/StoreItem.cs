/*
 * Holds one product's store details (id, text and price), filled by IAPManager from the store's
 * product info reply.
 */
using UnityEngine;

/*
 * The StoreItem (Model)
 */
public class StoreItem {
    public string productId;
    public string title;
    public string description;

    public string priceString;
    public float priceNumber;
    public string currencyCode;
}
