/*
 * Holds one configured store product read by GameConfig.Init, where badgeText may stay null.
 */
using UnityEngine;


public class StoreItemConfig
{
    public string productId;
    public ProductType productType;
    public int amount;
    public string title;
    public string badgeText;
}
