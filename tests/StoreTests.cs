/*
 * Tests StorePanel against the purchasing layer. Layout builds the store's children, and Store
 * places it in a Menu root with a yes/no dialog. UnityPurchasing.TestSetProduct gives the
 * extra-stage product a price; Dispose clears it after each test. The tests check the headers, the
 * label colors and the code-length rule. They also check that buying asks first and that a failed
 * purchase grants nothing.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class StoreTests : GameTest
{
	/// <summary>
	/// Product ID the store looks up for the extra stage.
	/// </summary>
	const string cExtraId = "com.velrefen.pitagora.extra.stage";

	internal static StorePanel Layout(Transform parent)
	{
		var store = UiPartsTests.Panel<StorePanel>(parent, "StorePanel", "ExtraButton", "NoAdButton", "PrivilegeButton", "RestoreButton");
		foreach (string n in new[] { "Extra", "NoAd", "Privilege" })
		{
			Add<UILabel>(store.transform, n + "Button/Label");
			Add<UISprite>(store.transform, n + "Button/Back");
		}
		foreach (string n in new[] { "ExtraHeader", "NoAdHeader" }) Add<UILabel>(store.transform, n);
		Add<UIInput>(store.transform, "PrivilegeInput").onChange.Add(new EventDelegate(store, "OnValueChangedPrivilege"));
		foreach (string n in new[] { "PanelHeader", "AllEnabled", "BackGround" }) Add<Transform>(store.transform, n);
		return store;
	}

	static StorePanel Store()
	{
		var root = Root("Menu");
		var store = Layout(root.transform);
		UiPartsTests.YesNo<MenuYesNoDialogPanel>(root.transform).gameObject.SetActive(false);
		UiPartsTests.Load(root);
		return store;
	}

	static string Header(StorePanel store, string item)
	{
		return store.transform.Find(item + "Header").GetComponent<UILabel>().text;
	}

	public override void Dispose()
	{
		// Clears any price a test set, so the next test starts with an unpriced product.
		UnityPurchasing.TestSetProduct(cExtraId, null, null);
		base.Dispose();
	}

	[Fact]
	public void AStoreWithoutPricesOffersNothingShowsAnOwnedItemSoldOutAndChecksTheCodeLength()
	{
		Global.gi().saveData.EnableItem(eStoreItem.NoAd);
		var store = Store();
		// Without a price the extra-stage header shows its not-found text and its label is gray.
		// NoAd, owned beforehand, shows as bought, and the restore button is hidden.
		Assert.Equal("追加ステージ\n商品が見つかりません", Header(store, "Extra"));
		Assert.Equal("広告の削除\n購入済み", Header(store, "NoAd"));
		Assert.Equal(Color.gray, store.transform.Find("ExtraButton/Label").GetComponent<UILabel>().color);
		Assert.False(store.transform.Find("RestoreButton").gameObject.activeSelf);

		Press(UiPartsTests.Find(store, "ExtraButton"));
		Frames(5);
		// Pressing an unpriced item opens no dialog and grants nothing.
		Assert.Null(GameObject.Find("YesNoDialogPanel"));
		Assert.False(Global.gi().saveData.HasItem(eStoreItem.ExtraStage));

		var input = store.transform.Find("PrivilegeInput").GetComponent<UIInput>();
		// Seven characters gray the privilege button's label; eight turn it white.
		input.value = "ABCD123";
		Assert.Equal(Color.gray, store.transform.Find("PrivilegeButton/Label").GetComponent<UILabel>().color);
		input.value = "ABCD1234";
		Assert.Equal(Color.white, store.transform.Find("PrivilegeButton/Label").GetComponent<UILabel>().color);
		Assert.Empty(Errors());
	}

	[Fact]
	public void APricedItemAsksFirstAndItsPurchaseFailsUnpaid()
	{
		UnityPurchasing.TestSetProduct(cExtraId, "¥240", null);
		var store = Store();
		var button = UiPartsTests.Find(store, "ExtraButton");
		// With a price set, the header shows it and the label turns white.
		Assert.Equal("追加ステージ\n¥240", Header(store, "Extra"));
		Assert.Equal(Color.white, store.transform.Find("ExtraButton/Label").GetComponent<UILabel>().color);

		Press(button);
		var yesNo = GameObject.Find("YesNoDialogPanel").GetComponent<MenuYesNoDialogPanel>();
		Assert.Equal("購入する", yesNo.transform.Find("Yes/Label").GetComponent<UILabel>().text);
		// While the question is open the item button is disabled; answering No enables it again.
		Assert.False(button.GetComponent<OnPressCaller>().enabled);
		Press(UiPartsTests.Find(yesNo, "No"));
		Frames(10);
		Assert.True(button.GetComponent<OnPressCaller>().enabled);

		Press(button);
		Press(UiPartsTests.Find(yesNo, "Yes"));
		Frames(5);
		var message = Global.gi().GetDialogPanel().transform.Find("MessageLabel").GetComponent<UILabel>().text;
		// Yes starts a purchase that fails as PurchasingUnavailable. The dialog names the product
		// and the reason, nothing is granted and the button comes back.
		Assert.Equal("Purchase failed: " + cExtraId + "\nPurchasingUnavailable", message);
		Assert.False(Global.gi().saveData.HasItem(eStoreItem.ExtraStage));
		Assert.True(button.GetComponent<OnPressCaller>().enabled);
	}
}
