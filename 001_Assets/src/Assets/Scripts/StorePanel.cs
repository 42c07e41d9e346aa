/*
 * Runs the in-app store panel: it registers the shop's non-consumable items with Unity IAP, shows
 * each item's price or status, runs the confirm-and-buy flow, and redeems privilege codes stored
 * in the NCMB backend. InitCacheField fills mStoreItems and the UI references, and InitializeIAP
 * needs them. Unity IAP then calls back into OnInitialized, ProcessPurchase, OnPurchaseFailed or
 * OnInitializeFailed. Ownership is kept in Global's saveData, and ApplyBuyItems redraws every
 * item's button and header from it. While m_PurchaseInProgress is set, item presses are refused,
 * and panel input stays disabled until a purchase callback turns it back on.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using NCMB;
using Purchasing = UnityEngine.Purchasing;
// use Unity IAP
/// <summary>
/// Store panel.
/// </summary>
public class StorePanel : MenuPanel, Purchasing.IStoreListener {
    public const bool cUseRestoreUI = false;
    public const bool cUseStore = true;

    // privilege
    private bool mIsPrivilegeChallenge;

    // store
    private bool mIsStoreInitialized;
    /// <summary>
    /// Stays null until OnInitialized runs. Buying and restoring both go through it, so neither can
    /// work before the store has reported back.
    /// </summary>
    private Purchasing.IStoreController m_Controller;
    private Purchasing.IAppleExtensions m_AppleExtensions;
    private Purchasing.ISamsungAppsExtensions m_SamsungExtensions;
    /// <summary>
    /// Set only once a purchase has actually been started. ProcessPurchase and OnPurchaseFailed
    /// clear it, and while it is set OnPress answers every button with the disable sound.
    /// </summary>
    private bool m_PurchaseInProgress;
    /// <summary>
    /// Chooses which extension RestoreTransactions goes through, Samsung Apps or Apple, when the
    /// restore button is pressed.
    /// </summary>
    private bool m_IsSamsungAppsStoreSelected;

    // customize field
    [SerializeField] private StoreItem[] mStoreItems;
    [SerializeField] private UIInput mPrivilegeInput;
    [SerializeField] private MenuYesNoDialogPanel mYesNoPanel;
    [SerializeField] private UILabel mPrivilegeButtonLabel;
    [SerializeField] private UISprite mPrivilegeButtonBack;
    [SerializeField] private Transform mRestoreButton;
    [SerializeField] private Transform mPanelHeader;
    [SerializeField] private Transform mAllEnabled;
    [SerializeField] private Transform mBackground;

    // cstr
    public StorePanel()
        : base() {
    }

    /// <summary>
    /// Builds both StoreItem entries, each indexed by its eStoreItem value, and finds the UI
    /// objects by child path. The yes/no dialog is looked up on the parent, so it must be a sibling
    /// of this panel. Each item key also names its button: key "Extra" pairs with the child
    /// "ExtraButton", which is how OnPress finds the item.
    /// </summary>
    public override bool InitCacheField() {
        mStoreItems = new StoreItem[2];
        var extraButtonLabel = transform.Find("ExtraButton/Label").GetComponent<UILabel>();
        var extraButtonBack = transform.Find("ExtraButton/Back").GetComponent<UISprite>();
        var extraHeaderLabel = transform.Find("ExtraHeader").GetComponent<UILabel>();
        mStoreItems[(int)eStoreItem.ExtraStage] = new StoreItem(extraButtonLabel, extraButtonBack, extraHeaderLabel, "Extra", "com.velrefen.pitagora.extra.stage");


        var noAdButtonLabel = transform.Find("NoAdButton/Label").GetComponent<UILabel>();
        var noAdButtonBack = transform.Find("NoAdButton/Back").GetComponent<UISprite>();
        var noAdHeaderLabel = transform.Find("NoAdHeader").GetComponent<UILabel>();
        mStoreItems[(int)eStoreItem.NoAd] = new StoreItem(noAdButtonLabel, noAdButtonBack, noAdHeaderLabel, "NoAd", "com.velrefen.pitagora.no.ad");

        mPrivilegeInput = transform.Find("PrivilegeInput").GetComponent<UIInput>();
        mPrivilegeButtonBack = transform.Find("PrivilegeButton/Back").GetComponent<UISprite>();
        mPrivilegeButtonLabel = transform.Find("PrivilegeButton/Label").GetComponent<UILabel>();
        mYesNoPanel = transform.parent.Find("YesNoDialogPanel").GetComponent<MenuYesNoDialogPanel>();


        mRestoreButton = transform.Find("RestoreButton");
        mPanelHeader = transform.Find("PanelHeader");
        mAllEnabled = transform.Find("AllEnabled");
        mBackground = transform.Find("BackGround");
        return true;
    }

    /// <summary>
    /// Redraws every item from three facts: whether it is owned, whether the store has initialized,
    /// and whether a price arrived for it. The button is enabled only when all three allow a sale.
    /// Example: NoAd not owned, store initialized, price "$0.99" gives an enabled button and the
    /// header "&lt;NoAd header&gt;\n$0.99". Once NoAd is owned, the button is disabled, the header
    /// ends with the sold-out text, and the banner is hidden.
    /// </summary>
    private void ApplyBuyItems() {

        for (int i = 0; i < (int)eStoreItem.Count; ++i) {
            var item = mStoreItems[i];
            bool hasItem = Global.gi().saveData.HasItem((eStoreItem)i);
            // An empty price counts as "not for sale" even after initialization, because
            // OnInitialized fills prices only for products the store returned.
            bool buttonEnable = !hasItem && mIsStoreInitialized && !string.IsNullOrEmpty(item.mLocalizedPrice);

            item.mIsButtonEnable = buttonEnable;
            Kui.SetButtonEnable(buttonEnable, item.mLabel, item.mBack);

            var itemHeader = LC.Label(string.Format("Item_{0}_Header", item.mItemKey));
            if (hasItem) {
                itemHeader = itemHeader + "\n" + LC.Label("Store_Soldout");
                if (i == (int)eStoreItem.NoAd) {
                    Global.gi().HideBanner();
                }
            }
            else {
                if (mIsStoreInitialized) {
                    if (!string.IsNullOrEmpty(item.mLocalizedPrice)) {
                        itemHeader = itemHeader + "\n" + item.mLocalizedPrice;
                    }
                    else {
                        itemHeader = itemHeader + "\n" + LC.Label("Store_ItemNotFound");
                    }
                }
                else {
                    itemHeader = itemHeader + "\n" + LC.Label("Store_Disable");
                }
            }
            item.mHeader.text = itemHeader;
        }
        // The restore button is hidden on every redraw, so restoring cannot be reached from this
        // panel's UI as shown.
        mRestoreButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Only stores the price; nothing on screen changes until ApplyBuyItems runs next.
    /// </summary>
    private void ApplyPrice(string localizedPrice, int itemIdx) {
        var item = mStoreItems[itemIdx];
        item.mLocalizedPrice = localizedPrice;
        
    }

    public override void OnControllVisible(bool visible) {
        base.OnControllVisible(visible);
    }

    /// <summary>
    /// IAP is started before the first redraw. At that point mIsStoreInitialized is false unless
    /// the store has already reported back, so the headers show the store-disabled text until
    /// OnInitialized redraws them.
    /// </summary>
    protected override void Awake() {
        base.Awake();
        InitializeIAP();
        ApplyBuyItems();
    }

    // Use this for initialization
    void Start() {}

    /// <summary>
    /// Clears the initialized flag and hides mAllEnabled, then registers every mStoreItems entry as
    /// a non-consumable product and starts Unity IAP with this panel as the listener. The outcome
    /// arrives later through OnInitialized or OnInitializeFailed.
    /// </summary>
    private void InitializeIAP() {
        mIsStoreInitialized = false;
        mAllEnabled.gameObject.SetActive(false);
        var module = Purchasing.StandardPurchasingModule.Instance();
        // The FakeStore supports: no-ui (always succeeding), basic ui (purchase pass/fail), and
        // developer ui (initialization, purchase, failure code setting). These correspond to
        // the FakeStoreUIMode Enum values passed into StandardPurchasingModule.useFakeStoreUIMode.
        module.useFakeStoreUIMode = Purchasing.FakeStoreUIMode.StandardUser;

        var builder = Purchasing.ConfigurationBuilder.Instance(module);

        builder.Configure<Purchasing.IMicrosoftConfiguration>().useMockBillingSystem = true;
 
        builder.Configure<Purchasing.IGooglePlayConfiguration>().SetPublicKey("YOUR_GOOGLE_PLAY_PUBLIC_KEY");
        // adding "esssential" items
        for (int storeItemIdx = 0; storeItemIdx < (int)eStoreItem.Count; ++storeItemIdx) {
            var storeItemId = mStoreItems[storeItemIdx].mItemId;
            // Products are added in eStoreItem order. The Mac App Store gets its own id, formed by
            // appending ".mac" to the shared id.
            builder.AddProduct(storeItemId, Purchasing.ProductType.NonConsumable,
                new Purchasing.IDs(){{storeItemId + ".mac", Purchasing.MacAppStore.Name}});
        }

        builder.Configure<Purchasing.IAmazonConfiguration>().WriteSandboxJSON(builder.products);

        builder.Configure<Purchasing.ISamsungAppsConfiguration>().SetMode(Purchasing.SamsungAppsMode.AlwaysSucceed);

        m_IsSamsungAppsStoreSelected = (module.androidStore == Purchasing.AndroidStore.SamsungApps);

        // Initialization finishes asynchronously. This method returns before any product data or
        // prices exist.
        UnityEngine.Purchasing.UnityPurchasing.Initialize(this, builder);
    }

    /// <summary>
    /// Keeps the controller and the store extensions, then copies receipts and prices into local
    /// state. The position of a product in products.all is used as its eStoreItem index, so this
    /// relies on that list following the order in which InitializeIAP added the products. The game
    /// saves only when a receipt unlocked something new. The panel then marks the store ready and
    /// redraws.
    /// </summary>
    public void OnInitialized(Purchasing.IStoreController controller, Purchasing.IExtensionProvider extensions) {
        m_Controller = controller;
        m_AppleExtensions = extensions.GetExtension<Purchasing.IAppleExtensions>();
        m_SamsungExtensions = extensions.GetExtension<Purchasing.ISamsungAppsExtensions>();

        m_AppleExtensions.RegisterPurchaseDeferredListener(OnDeferred);

        if (Debug.isDebugBuild) {
            Debug.Log("Available items:");
            foreach (var item in controller.products.all) {
                if (item.availableToPurchase) {
                    Debug.Log(string.Join(" - ",
                              new[] {
                            item.metadata.localizedTitle,
                            item.metadata.localizedDescription,
                            item.metadata.isoCurrencyCode,
                            item.metadata.localizedPrice.ToString(),
                            item.metadata.localizedPriceString,
                            item.transactionID,
                            item.receipt}));
                }
            }
        }
        var hasChange = false;
        for (int itemIdx = 0; itemIdx < m_Controller.products.all.Length; ++itemIdx) {
            var item = m_Controller.products.all[itemIdx];
            if (!Global.gi().saveData.HasItem((eStoreItem)itemIdx) && item.hasReceipt) {
                hasChange = true;
                Global.gi().saveData.EnableItem((eStoreItem)itemIdx);
            }
            var localizedPriceString = string.Format("{0} - {1}", item.metadata.localizedTitle, item.metadata.localizedPriceString);
            // The price is stored even for items the player already owns, but ApplyBuyItems shows
            // the sold-out text for those instead.
            ApplyPrice(item.metadata.localizedPriceString, itemIdx);
        }
        if (hasChange) {
            Global.gi().Save();
        }
        mIsStoreInitialized = true;
        ApplyBuyItems();
    }

    // Update is called once per frame
    void Update() {}

    /// <summary>
    /// Acts only on release (isPress false). Any press during a purchase is refused first. After
    /// that, the restore and privilege buttons are matched by name, and everything else is looked
    /// up among the item buttons.
    /// </summary>
    public override void OnPress(GameObject button, bool isPress) {
        if (!isPress) {
            if (m_PurchaseInProgress) {
                AudioManager.gi().PlayDisableSE();
                return;
            }

            if (button.name == "RestoreButton") {
                AudioManager.gi().PlayDecideSE();

                if (m_IsSamsungAppsStoreSelected) {
                    m_SamsungExtensions.RestoreTransactions(OnTransactionsRestored);
                } else {
                    m_AppleExtensions.RestoreTransactions(OnTransactionsRestored);
                }
            } else if (button.name == "PrivilegeButton") {
                ChallengePrivilege();
            } else {
                bool hitItem = false;
                // search item button
                for (int i = 0; i < (int)eStoreItem.Count; ++i) {
                    // A name such as "NoAdButton" matches the item whose key is "NoAd". A matched
                    // but disabled item is silent; only a name matching no item is logged as an
                    // error.
                    if (button.name == string.Format("{0}Button", mStoreItems[i].mItemKey)) {
                        hitItem = true;
                        if (mStoreItems[i].mIsButtonEnable) {
                            AudioManager.gi().PlayDecideSE();
                            StartCoroutine(ConfirmAndBuyItem_IE(i));
                        }
                        break;
                    }
                }
                if (!hitItem) {
                    Debug.LogErrorFormat("Unexpected button:{0}", button.name);
                }
            }
        }
    }

    /// <summary>
    /// Disables panel input and waits for the yes/no answer. On yes, the purchase is started and
    /// input stays disabled, because the dialog and controls are restored later by ProcessPurchase
    /// or OnPurchaseFailed. On cancel, the dialog is hidden and input returns at once.
    /// </summary>
    IEnumerator ConfirmAndBuyItem_IE(int itemIdx) {
        var item = mStoreItems[itemIdx];
        nguiPanelManager.SetControllEnable(false);
        mYesNoPanel.gameObject.SetActive(true);
        yield return mYesNoPanel.StartDialog(LC.Label(string.Format("Item_{0}_Detail", item.mItemKey)), LC.Label("Store_Buy"), LC.Label("Store_Cancel"));
        if (mYesNoPanel.IsYes()) {
            // Indexes products.all by the eStoreItem value, the same order assumption that
            // OnInitialized makes.
            m_Controller.InitiatePurchase(m_Controller.products.all[itemIdx]);
            m_PurchaseInProgress = true;
        }
        else {
            yield return mYesNoPanel.SetVisible_CR(false);
            nguiPanelManager.SetControllEnable(true);
        }
    }

    private bool IsValidPrivilegeId() {
        string privilegeId = this.mPrivilegeInput.value;
        return Privilege.IsValidPrivilegeId(privilegeId);
    }

    /// <summary>
    /// Runs only when no challenge is flagged and the input passes Privilege.IsValidPrivilegeId;
    /// otherwise it plays the disable sound. It queries the "privilege" class for a record whose
    /// privilege_id equals the typed code, and the callback decides the outcome.
    /// </summary>
    private void ChallengePrivilege() {
        if (!mIsPrivilegeChallenge && IsValidPrivilegeId()) {
            AudioManager.gi().PlayDecideSE();
            string privilegeId = this.mPrivilegeInput.value;
            mIsPrivilegeChallenge = true;
            var query = new NCMBQuery<NCMBObject>("privilege");

            query.WhereEqualTo("privilege_id", privilegeId);

            query.Find((objList, e) => {
                if (e != null) {
                    DialogPanel dialog = Global.gi().GetDialogPanel();
                    string errorMessage;
                    // Errors that SoldanexException recognises are shown as a localized message.
                    // Any other error shows the raw backend text and is logged with its code.
                    if (SoldanexException.TryHandleNcmbException(e, out errorMessage)) {
                        // server was found
                        dialog.StartDialog(LC.Label(errorMessage));
                    }
                    else {
                        // client error
                        dialog.StartDialog(e.ErrorMessage);
                        Debug.LogErrorFormat("Error. Code:{0}, Message:{1}", e.ErrorCode, e.ErrorMessage);
                    }
                }
                else {
                    DialogPanel dialog = Global.gi().GetDialogPanel();
                    // No match shows "invalid". For a match, only the first record is read, and
                    // its is_used flag decides between "already used" and granting the privilege.
                    if (objList.Count == 0) {
                        dialog.StartDialog(LC.Label("Privilege_Invalid"));
                    }
                    else {
                        var obj = objList[0];
                        bool isUsed = (bool)obj["is_used"];
                        if (isUsed) {
                            dialog.StartDialog(LC.Label("Privilege_Used"));
                        }
                        else {
                            dialog.StartDialog(LC.Label("Privilege_Ok"));
                            // The privilege is applied and saved locally, and the panel redrawn,
                            // before the record is marked used. The update to the backend is sent
                            // with SaveAsync without waiting for its result.
                            Global.gi().ApplyPrivilege();
                            Global.gi().Save();
                            ApplyBuyItems();
                            obj["is_used"] = true;
                            obj.SaveAsync();
                        }
                    }
                }
            });

            mIsPrivilegeChallenge = false;
        }
        else {
            AudioManager.gi().PlayDisableSE();
        }
    }

    /// <summary>
    /// Finds the product's item by prefix: an item matches when the purchased id begins with that
    /// item's mItemId. It unlocks the item only if it is not yet owned and a receipt is present. In
    /// every case it then re-enables input, hides the dialog, clears the in-progress flag and
    /// redraws.
    /// </summary>
    public Purchasing.PurchaseProcessingResult ProcessPurchase(Purchasing.PurchaseEventArgs e) {
            Debug.Log("Purchase OK: " + e.purchasedProduct.definition.id);
            Debug.Log("Receipt: " + e.purchasedProduct.receipt);
            Debug.Log(e.purchasedProduct.hasReceipt);
            Debug.Log(e.purchasedProduct.metadata);
            Debug.Log(e.purchasedProduct.definition);
            var hitItem = false;
            // search item button
            for (int i = 0; i < (int)eStoreItem.Count; ++i) {
                var item = mStoreItems[i];
                if (SoldanexStr.StrHasPrefix(e.purchasedProduct.definition.id, item.mItemId)) {
                    if (!Global.gi().saveData.HasItem((eStoreItem)i) && e.purchasedProduct.hasReceipt) {
                        Global.gi().saveData.EnableItem((eStoreItem)i);
                    }
                    else {
                        Debug.LogWarningFormat("Already has item. id:{0} store_id:{1}", e.purchasedProduct.definition.id, e.purchasedProduct.definition.storeSpecificId);
                    }
                    hitItem = true;
                    break;
                }
            }
            if (!hitItem) {
                Debug.LogWarningFormat("Item not found. id:{0} store_id:{1}", e.purchasedProduct.definition.id, e.purchasedProduct.definition.storeSpecificId);
            }
            nguiPanelManager.SetControllEnable(true);
            mYesNoPanel.SetVisible(false);
            m_PurchaseInProgress = false;
            ApplyBuyItems();
        // Complete tells Unity IAP that this purchase has been handled, so the store does not keep
        // it pending.
        return Purchasing.PurchaseProcessingResult.Complete;
    }

    /// <summary>
    /// Shows the product id and failure reason to the player and undoes the locks set by
    /// ConfirmAndBuyItem_IE, so a new purchase can be tried.
    /// </summary>
    public void OnPurchaseFailed(Purchasing.Product item, Purchasing.PurchaseFailureReason r) {
        DialogPanel dialog = Global.gi().GetDialogPanel();
        Debug.Log(r.ToString());
        dialog.StartDialog("Purchase failed: " + item.definition.id + "\n" + r.ToString());
        nguiPanelManager.SetControllEnable(true);
        mYesNoPanel.SetVisible(false);
        m_PurchaseInProgress = false;
    }

    /// <summary>
    /// Each known reason gets its own log line. The player always sees the reason's enum name in a
    /// dialog. mIsStoreInitialized stays false, so items keep the store-disabled text.
    /// </summary>
    public void OnInitializeFailed(Purchasing.InitializationFailureReason error) {
        Debug.Log("Billing failed to initialize!");
        switch (error) {
            case Purchasing.InitializationFailureReason.AppNotKnown:
                Debug.LogError("Is your App correctly uploaded on the relevant publisher console?");
                break;
            case Purchasing.InitializationFailureReason.PurchasingUnavailable:
                Debug.Log("Billing disabled!");
                break;
            case Purchasing.InitializationFailureReason.NoProductsAvailable:
                Debug.Log("No products available for purchase!");
                break;
        }
        var dialog = Global.gi().GetDialogPanel();
        dialog.StartDialog(error.ToString());
    }

    /// <summary>
    /// Uses the same receipt scan and index mapping as OnInitialized. It saves and redraws only
    /// when a new item was unlocked.
    /// </summary>
    void OnTransactionsRestored(bool success) {
        var hasChange = false;
        for (int itemIdx = 0; itemIdx < m_Controller.products.all.Length; ++itemIdx) {
            var item = m_Controller.products.all[itemIdx];
            if (!Global.gi().saveData.HasItem((eStoreItem)itemIdx) && item.hasReceipt) {
                Global.gi().saveData.EnableItem((eStoreItem)itemIdx);
                hasChange = true;
            }
        }
        if (hasChange) {
            Global.gi().Save();
            ApplyBuyItems();
        }
        Debug.Log("Transactions restored.");
    }
    
    void OnDeferred(Purchasing.Product item) {
        Debug.Log("Purchase deferred: " + item.definition.id);
    }

    private void SetPrivilegeButtonEnable(bool isEnable) {
        Kui.SetButtonEnable(isEnable, mPrivilegeButtonLabel, mPrivilegeButtonBack);
    }

    /// <summary>
    /// Enables the privilege button as the player types, but only while the input is a well-formed
    /// code.
    /// </summary>
    public void OnValueChangedPrivilege() {
        bool disp = IsValidPrivilegeId();
        SetPrivilegeButtonEnable(disp);
    }
}
