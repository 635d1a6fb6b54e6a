using UnityEngine;
using SELROZA.AppStore;

/// <summary>
/// The main menu and its store submenu. Both panels wait offscreen where the scene puts them and
/// slide in to the centre. The store lists the app store's products, asks it to buy the one
/// pressed, and restores earlier purchases.
/// </summary>
public class MenuWindowBehaviour : MonoBehaviour
{
	public GameController gameController;
	
	public UIImageButton menuButton;
	public GameObject menuNotificationBadge;
	public GameObject mainPanel;
	public GameObject storePanel;
	public UITable storeTable;
	public GameObject storeEntryPrefab;
	
	public PanelState panelState;
	public PanelState submenuPanelState;
	
	private Vector3 mainPanelClosedPosition;
	private Vector3 storePanelClosedPosition;
	
	void Awake()
	{
		mainPanelClosedPosition = mainPanel.transform.localPosition;
		storePanelClosedPosition = storePanel.transform.localPosition;
		mainPanel.SetActive(false);
		storePanel.SetActive(false);
	}
	
	public bool IsOpen
	{
		get { return panelState != PanelState.Closed || submenuPanelState != PanelState.Closed; }
	}
	
	void OnMenuButtonPressed()
	{
		if(panelState == PanelState.Open)
		{
			SlideOutMainMenu();
		}
		else if(panelState == PanelState.Closed && submenuPanelState == PanelState.Closed
				&& gameController.gamesWindowBehaviour.panelState == PanelState.Closed)
		{
			SlideInMainMenu();
		}
	}
	
	void SlideInMainMenu()
	{
		Slide(mainPanel, new Vector3(0f, mainPanelClosedPosition.y, mainPanelClosedPosition.z), "OnMainMenuSlideInFinished");
		panelState = PanelState.Opening;
		menuNotificationBadge.GetComponent<NotificationBadgeScript>().HideBadge();
	}
	
	void OnMainMenuSlideInFinished()
	{
		panelState = PanelState.Open;
	}
	
	public void SlideOutMainMenu()
	{
		if(submenuPanelState == PanelState.Open)
		{
			OnSubmenuBack();
		}
		Slide(mainPanel, mainPanelClosedPosition, "OnMainMenuSlideOutFinished");
		panelState = PanelState.Closing;
		menuNotificationBadge.GetComponent<NotificationBadgeScript>().ShowBadge();
	}
	
	void OnMainMenuSlideOutFinished()
	{
		mainPanel.SetActive(false);
		panelState = PanelState.Closed;
	}
	
	public void OnOutsideButtonPressed()
	{
		if(panelState == PanelState.Open)
		{
			SlideOutMainMenu();
		}
		else if(submenuPanelState == PanelState.Open)
		{
			OnSubmenuBack();
		}
	}
	
	void OnStoreButtonPressed()
	{
		SlideInStoreSubMenu(true);
	}
	
	/// <summary>
	/// With a_showMainMenu the main menu slides in beneath the store, so that going back from the
	/// store lands in the menu; without it, going back returns to the game.
	/// </summary>
	public void SlideInStoreSubMenu(bool a_showMainMenu)
	{
		if(a_showMainMenu && panelState == PanelState.Closed)
		{
			SlideInMainMenu();
		}
		if(submenuPanelState != PanelState.Closed)
		{
			return;
		}
		
		// The product list is read again from the config, then the store answers with its prices.
		gameController.appStore.GetProducts(OnProductsLoaded);
		PopulateStore();
		
		Slide(storePanel, new Vector3(0f, storePanelClosedPosition.y, storePanelClosedPosition.z), "OnSubmenuSlideInFinished");
		submenuPanelState = PanelState.Opening;
	}
	
	void OnSubmenuSlideInFinished()
	{
		submenuPanelState = PanelState.Open;
	}
	
	public void OnSubmenuBack()
	{
		Slide(storePanel, storePanelClosedPosition, "OnSubmenuSlideOutFinished");
		submenuPanelState = PanelState.Closing;
	}
	
	void OnSubmenuSlideOutFinished()
	{
		storePanel.SetActive(false);
		submenuPanelState = PanelState.Closed;
	}
	
	void Slide(GameObject a_panel, Vector3 a_to, string a_callWhenFinished)
	{
		a_panel.SetActive(true);
		TweenPosition tp = TweenPosition.Begin(a_panel, 0.4f, a_to);
		tp.method = UITweener.Method.EaseOut;
		tp.eventReceiver = gameObject;
		tp.callWhenFinished = a_callWhenFinished;
	}
	
	void PopulateStore()
	{
		while(storeTable.transform.childCount > 0)
		{
			DestroyImmediate(storeTable.transform.GetChild(0).gameObject);
		}
		
		foreach(AppStore.Product product in gameController.appStore.productList)
		{
			bool purchased = (product.state == AppStore.PurchaseState.Purchased);
			// Hidden products, or those the store does not sell, are listed only once bought.
			if(product.availableForSale || purchased)
			{
				GameObject entry = NGUITools.AddChild(storeTable.gameObject, storeEntryPrefab);
				entry.name = product.identifier;
				entry.transform.Find("Sprite").GetComponent<UISprite>().spriteName = product.spriteName;
				entry.transform.Find("Label").GetComponent<UILabel>().text =
					product.title + " - " + (purchased ? Localization.Localize("Store_Purchased") : product.price) + "\n" + product.description;
				entry.GetComponent<UIButton>().isEnabled = !purchased;
				entry.GetComponent<UIButtonMessage>().target = gameObject;
				entry.GetComponent<UIButtonMessage>().functionName = "OnProductPressed";
			}
		}
		
		storeTable.Reposition();
	}
	
	void OnProductsLoaded(AppStore.StoreState a_state)
	{
		PopulateStore();
	}
	
	void OnProductPressed(GameObject a_entry)
	{
		gameController.appStore.RequestPurchase(a_entry.name, OnTransactionComplete);
	}
	
	void OnRestorePressed()
	{
		gameController.appStore.RestorePurchases(OnTransactionComplete);
	}
	
	void OnTransactionComplete(AppStore.TransactionState a_state, AppStore.Product[] a_products, string a_error)
	{
		// Products come only with a purchase or restore that went through.
		if(a_products != null)
		{
			gameController.PlayPurchaseSound();
			foreach(AppStore.Product product in a_products)
			{
				if(product.identifier == "noads")
				{
					CameraBehaviour.instance.DisableAdvert();
				}
			}
		}
		else if(a_state == AppStore.TransactionState.Failed)
		{
			gameController.alertPanel.Open(null, null, Localization.Localize("Store_Title"), a_error, Localization.Localize("Alert_OK"), null);
		}
		
		PopulateStore();
	}
}
