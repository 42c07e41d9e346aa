/*
 * Bundles one store entry's labels, background sprite, detail key and item id, plus its localized
 * price and a button-enabled flag that starts false.
 */
using UnityEngine;
using System;
using Purchasing = UnityEngine.Purchasing;

[Serializable()]
public class StoreItem
{
	public UILabel mLabel;
	public UISprite mBack;
	public UILabel mHeader;
	public string mItemKey;
	public string mItemId;
	/// <summary>
	/// The constructor leaves this unset, so it stays null until assigned.
	/// </summary>
	public string mLocalizedPrice;
	public bool mIsButtonEnable = false;
	
	public StoreItem(UILabel label, UISprite back, UILabel header
		, string detailKey, string itemId)
	{
		mLabel = label;
		mBack = back;
		mHeader = header;
		mItemKey = detailKey;
		mItemId = itemId;
		mIsButtonEnable = false;
	}
}
