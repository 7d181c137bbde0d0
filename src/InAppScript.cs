/*
 * Sells coin packages by one of two routes, chosen by GameCenter flags, and credits them once they
 * are confirmed. The web route posts a package id to a server and saves the returned transaction
 * id under "tranid". It then opens the payment page in the browser, waits for OnApplicationPause
 * to report the return, and posts the id for confirmation; a matching reply becomes a purC for
 * InAppPurchaseCompleted. The other route buys through Soomla with payloadConst. Crediting
 * validates the purC, grants coins through GameManager, updates stored totals and posts a purData
 * report. The saved "tranid" persists across launches: it is rechecked at startup and before each
 * web purchase, and deleted once credited.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Shape of the transaction-creation reply parsed by JsonUtility in RequestURL; lowercase status
/// and transId are read on one gateway path, and Status, Authority and url on the other, as
/// CheckingTransAvilable shows.
/// </summary>
[System.Serializable]
public class purst {
	public int status;
	public long transId;
	public int Status;
	public string Authority;
	public string url;
}

/// <summary>
/// Purchase record passed to InAppPurchaseCompleted; the web flow fills orderId and purchaseToken
/// with the same saved transaction id, which CheckValidation requires to be equal.
/// </summary>
[System.Serializable]
public class purC
{
	public string id;
	public string payload;
	public string purchaseToken;
	public string orderId;
}

/// <summary>
/// Confirmation reply parsed in RequestURL_Check and kept in factor_data, so AddPurchaseToServer
/// can copy the whole reply into its report.
/// </summary>
[System.Serializable]
public class conf
{
	public int status;
	/// <summary>
	/// Held as a string so RequestURL_Check can compare it directly with the saved "tranid" value.
	/// </summary>
	public string transId;
	public int amount;
	public string mobile;
	public string factorNumber;
	public string cardNumber;
	public bool active;
	public string date;
	public string message;
	public int Status;
	public string Authority;
	public string transaction;
}

public class InAppScript : MonoBehaviour
{
	/// <summary>
	/// Payload sent with the Soomla BuyItem call and stamped on web purchases; CheckValidation
	/// rejects any purchase whose payload differs.
	/// </summary>
	const string payloadConst = "fan96";
	const int marketId = 1;

	/// <summary>
	/// Singleton reference set in Awake; send_billing_support calls its checks through it.
	/// </summary>
	public static InAppScript _inapp;
	/// <summary>
	/// Static so the handler instance created during initialization stays referenced.
	/// </summary>
	private static Soomla.Store.Example.ExampleEventHandler soomlaHandler;
	/// <summary>
	/// Guards InAppPurchaseInitialize so setup runs once per instance; it is set before the work,
	/// so a swallowed exception does not lead to a retry.
	/// </summary>
	bool lastInitialize = false;
	/// <summary>
	/// Set by PurchaseURL and cleared after one error dialog, so SetMessageToError stays silent for
	/// checks not started by a purchase, such as the one from InAppPurchaseInitialize.
	/// </summary>
	bool currentPurchase = false;
	/// <summary>
	/// True while PurchaseURL rechecks a leftover saved transaction; if that check fails,
	/// RequestURL_Check deletes the id and restarts PurchaseURL with pur_id instead of showing an
	/// error.
	/// </summary>
	bool fastStoreCheck = false;
	/// <summary>
	/// Package id remembered across that recheck, so the restarted PurchaseURL buys the same
	/// package.
	/// </summary>
	int pur_id = 0;
	/// <summary>
	/// Last parsed confirmation, read later by AddPurchaseToServer.
	/// </summary>
	conf factor_data;
	/// <summary>
	/// Raised just before the app hands off to the Soomla store or the browser; RequestURL lowers
	/// it once the app has resumed.
	/// </summary>
	public bool openPortPurchase{set;get;}

	/// <summary>
	/// Mirrors OnApplicationPause; RequestURL sets it true before opening the browser and waits
	/// until the resume callback turns it false.
	/// </summary>
	bool applicationPause = false; 

	/// <summary>
	/// Registers the singleton and keeps the object across scene loads, so coroutines waiting on
	/// the browser return keep running; it also keeps the screen awake.
	/// </summary>
	void Awake() 
	{
		_inapp = this;
		DontDestroyOnLoad(gameObject);
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
	}

	/// <summary>
	/// Initializes the store, sets up the user id, then starts the one-time report of which store
	/// apps are installed.
	/// </summary>
	void Start()
	{
		InAppPurchaseInitialize();
		GameCenter.SetupUserID();
		StartCoroutine(send_billing_support());	
	}


	/// <summary>
	/// The store counts as usable when its package has a launch intent; the non-web branch of
	/// InAppPurchaseLaunch refuses to buy without it.
	/// </summary>
	public bool bazaarBillingSupport(){
		return IsAppInstalled("com.farsitel.bazaar");
	}

	public bool amirzaInAppInstalled(){
		return IsAppInstalled("com.BrainLadder.Amirza");
	}
	
	public bool kalamInAppInstalled(){
		return IsAppInstalled("com.ordibeheshtstudio.kalamatic");
	}

	public bool CustomInAppInstalled(string package_name){
		return IsAppInstalled(package_name);
	}


	public void InAppPurchaseInitialize()
	{
			// Any exception from loading, rechecking or store setup is swallowed, and
			// lastInitialize stays true, so setup is not attempted again.
			try{

					if(!lastInitialize){
					
						lastInitialize = true;

						// A saved id other than "0" or empty means an earlier web payment was
						// never confirmed, so it is rechecked before the store starts; because
						// currentPurchase is false, a failed check shows no dialog.
						string t_data = GameCenter.LoadGame("tranid","0");
    					if(t_data != "0" && t_data != string.Empty){
							PurchaseURL_Check(t_data);
						}
						soomlaHandler = new Soomla.Store.Example.ExampleEventHandler ();
						Soomla.Store.SoomlaStore.Initialize (new Soomla.Store.Example.MuffinRushAssets ());

					}

			}catch{

			}

	}

	/// <summary>
	/// Reports only that some network route exists, not that the purchase server can be reached.
	/// </summary>
	public bool GetAInternetAccess(){

		bool hasInternet = false;
		if(Application.internetReachability != NetworkReachability.NotReachable){
			hasInternet = true;
		}
		return hasInternet;
	}

	/// <summary>
	/// Routes a purchase: with googleplay_support it uses the web flow through PurchaseURL after an
	/// internet check, otherwise the Soomla store after checking that its app is installed.
	/// </summary>
	public void InAppPurchaseLaunch(int id)
	{
		if(GameCenter.googleplay_support){

			if(!GetAInternetAccess()){
				SetMessageToInternetAccess();
				return;
			}
			PurchaseURL(id);

		}else{

			if(!bazaarBillingSupport()){
				SetMessageToNoBazaar();
				return;
			}

			// Defaults to coins01, so an id outside the switch cases, such as 0 or 9, buys the
			// first package.
			string string_itemID = Soomla.Store.Example.MuffinRushAssets.coins01.ItemId;

			
			// Ids 1 to 8 map to coins01 to coins08, and 10 and 11 to the two special packs;
			// GetPackageName and GetPackageId use the same numbering.
			switch(id){
				case 1:
				string_itemID = Soomla.Store.Example.MuffinRushAssets.coins01.ItemId;
				break;
				case 2:
				string_itemID = Soomla.Store.Example.MuffinRushAssets.coins02.ItemId;
				break;
				case 3:
				string_itemID = Soomla.Store.Example.MuffinRushAssets.coins03.ItemId;
				break;
				case 4:
				string_itemID = Soomla.Store.Example.MuffinRushAssets.coins04.ItemId;
				break;
				case 5:
				string_itemID = Soomla.Store.Example.MuffinRushAssets.coins05.ItemId;
				break;
				case 6:
				string_itemID = Soomla.Store.Example.MuffinRushAssets.coins06.ItemId;
				break;
				case 7:
				string_itemID = Soomla.Store.Example.MuffinRushAssets.coins07.ItemId;
				break;
				case 8:
				string_itemID = Soomla.Store.Example.MuffinRushAssets.coins08.ItemId;
				break;
				case 10:
				string_itemID = Soomla.Store.Example.MuffinRushAssets.specialcoins.ItemId;
				break;
				case 11:
				string_itemID = Soomla.Store.Example.MuffinRushAssets.specialcoins02.ItemId;
				break;

			}

			openPortPurchase = true;
			Soomla.Store.StoreInventory.BuyItem (string_itemID,payloadConst);

		}

	}



	/*---- FAST URL --- */

	void FailedRequestURL(string error_str=null)
	{
		
		// Builds a single-button error dialog; a null error_str falls back to a generic localized
		// text.
		msgClass msg_class = new msgClass ();
		msg_class.message_id = "FailedRequest";
		msg_class.title_text = "خطای فروشگاه";
		msg_class.ok_button_text = "قبول";
		msg_class.cancel_button = false;

		if(error_str==null){
			error_str = "لطفا یک وقت دیگر وارد فروشگاه شوید!";
		}

		msg_class.description_text = error_str;

		MessageScript._message.ShowNewMessage(msg_class);

	}

	/// <summary>
	/// Accepts a creation reply according to the gateway: with zarinpal_method it needs Status of
	/// at least 100, a non-null url and an Authority longer than 4 characters; otherwise it needs
	/// status 1 and a positive transId, so {status:1, transId:0} is rejected.
	/// </summary>
	bool CheckingTransAvilable(purst tSta){

		if(GameCenter.zarinpal_method){

			if(tSta.Status >= 100 && tSta.Authority != null  && tSta.url != null && tSta.Authority.Length > 4){
				return true;
			}


		}else{

			if(tSta.status == 1 && tSta.transId > 0){
				return true;
			}

		}

		return false;
	}

	/// <summary>
	/// Starts a web purchase; the loading panel stays up until RequestURL or RequestURL_Check takes
	/// it down.
	/// </summary>
	public void PurchaseURL(int id)
	{

		currentPurchase = true;

		GameManager._interface.LoadingTopPanel(true);

		Debug.Log("[start processing...]");

		// A saved id other than "0" is confirmed before anything is bought. If that check credits
		// it, no new purchase starts; otherwise RequestURL_Check deletes the id and calls
		// PurchaseURL again with pur_id.
		string last_trans = GameCenter.LoadGame("tranid","0");

		if(last_trans != "0"){
			pur_id = id;
			fastStoreCheck = true;
			PurchaseURL_Check(last_trans);
			return;
		}

		fastStoreCheck = false;

		string url_data = "https://bg.gamehost.example/fandogh/Purchases/google_code/res/send.php";

		if(GameCenter.zarinpal_method){
			url_data = "https://bg.gamehost.example/fandogh/Purchases/google_code/res/zarinpal.php";
		}

		

		Debug.Log("amount: "+id);

		WWWForm purForm = new WWWForm();
		// The package id itself is posted under the amount field; on the zarinpal_method path its
		// coin count is added as well.
		purForm.AddField("amount",id);

		if(GameCenter.zarinpal_method){
			purForm.AddField("coins", GameManager._interface.GetCoinsPackage(id));
		}

		WWW www = new WWW(url_data,purForm);
		StartCoroutine(RequestURL(www));

	}

	/// <summary>
	/// Creates the transaction, hands the user to the payment page, and once the app resumes asks
	/// for confirmation.
	/// </summary>
	IEnumerator RequestURL(WWW www)
	{
		
		
			
			yield return www;

		
			if (www.error == null)
			{
		
		

				Debug.Log("[COMPLETED]: " +www.text);

				// A parse failure leaves tSta null and takes the same error path as an empty
				// reply.
				purst tSta = null;
				try{
					tSta = JsonUtility.FromJson<purst>(www.text);
				}catch{
				}

				Debug.Log(tSta);


				if(tSta==null){
					Debug.Log("[ERROR]: " +www.error);
					GameManager._interface.LoadingTopPanel(false);
					FailedRequestURL("اشکال در پرداخت!\nلطفا یک وقت دیگر مجددا تلاش کنید.");
					yield break;
				}

				bool trans_act = false;

				if(CheckingTransAvilable(tSta)){

					trans_act = true;

					if(GameCenter.zarinpal_method){
						// The Authority passes through int.Parse before it is saved, so "000123"
						// is stored as "123", the same form that PurchaseURL_Check posts.
						GameCenter.SaveGame("tranid",int.Parse(tSta.Authority.ToString()).ToString());

						Debug.Log("[COMPLETED]: " +tSta.Authority);
						yield return new WaitForEndOfFrame();

						// applicationPause is set before OpenURL, so the wait loop below holds
						// until OnApplicationPause(false) reports the return to the app.
						applicationPause = true;
						openPortPurchase = true; 
						Debug.Log(tSta.url);
						Application.OpenURL(tSta.url);

						
					}else{
						// The id is saved before the browser opens, so a later launch can still
						// recheck it if the app is closed during payment.
						GameCenter.SaveGame("tranid",tSta.transId.ToString());

						Debug.Log("[COMPLETED]: " +tSta.transId);
						yield return new WaitForEndOfFrame();

						applicationPause = true;
						openPortPurchase = true; 
						
						Application.OpenURL("https://pay.ir/payment/gateway/" + tSta.transId);
						

					}

					// The loading panel is shown again while the user is away in the browser.
					GameManager._interface.LoadingTopPanel(true);

				}else{
					Debug.Log("[ERROR]: TransID is " +tSta.transId);
					GameManager._interface.LoadingTopPanel(false);
					FailedRequestURL("تراکنش نامعتبر است!");
				}


				if(trans_act){

					// Yields one frame at a time until the resume callback clears the flag.
					while(applicationPause){
						yield return new WaitForEndOfFrame();
					}


					yield return new WaitForSeconds(0.05f);

					openPortPurchase = false;


					// Confirms with the same id that was just saved, so RequestURL_Check can match
					// the reply against the stored "tranid".
					if(GameCenter.zarinpal_method){	
						PurchaseURL_Check(tSta.Authority.ToString());
					}else{
						PurchaseURL_Check(tSta.transId.ToString());
					}

				}
					
			}
			else
			{
				Debug.Log("[ERROR]: " +www.error);
				GameManager._interface.LoadingTopPanel(false);
				FailedRequestURL("اشکال در پرداخت!\nلطفا چند دقیقه دیگر مجددا تلاش کنید.");
			}
				

		
		
	}


	/// <summary>
	/// Normalizes the id through int.Parse, so "0042" becomes "42", before posting it as id to the
	/// confirm endpoint of the active gateway; a non-numeric id throws from int.Parse.
	/// </summary>
	public void PurchaseURL_Check(string transId)
	{

		transId = int.Parse(transId).ToString();



		Debug.Log("[start processing...]");
		Debug.Log("Trans: "+transId);
		

		string url_data = "https://bg.gamehost.example/fandogh/Purchases/google_code/confirm.php";

		if(GameCenter.zarinpal_method){
			url_data = "https://bg.gamehost.example/fandogh/Purchases/google_code/zarinpal_confirm.php";
		}

		WWWForm purForm = new WWWForm();
		purForm.AddField ("id", transId);
		
		WWW www = new WWW(url_data,purForm);
		StartCoroutine(RequestURL_Check(www));
		
	}

	IEnumerator RequestURL_Check(WWW www)
	{

		// Records whether this check credited the purchase; the code at the end uses it to decide
		// whether a recheck should go on to a fresh purchase.
		bool paySus = false;
			
			yield return www;

		// The loading panel closes as soon as any reply arrives, whatever the outcome.
		if(GameManager._interface)
		{
			GameManager._interface.LoadingTopPanel(false);
		}

		
					if (www.error == null)
					{

						try{

							factor_data = JsonUtility.FromJson<conf>(www.text);
							Debug.Log("Trans: "+factor_data);

						}catch
						{
							// An unparseable reply counts as a rejected transaction; if
							// GameManager has setFailed raised, the token-failed dialog is shown
							// once and the flag is cleared.
							if(GameManager._interface.setFailed)
							{
								TokenFailed();
								GameManager._interface.setFailed = false;
							}
							

							Debug.Log("Error: " + www.text);
							// Outside a recheck the error dialog is shown; during one, the stale
							// id is dropped and the purchase for pur_id restarts instead.
							if(!fastStoreCheck){
								SetMessageToError(www.text);
							}else{
								// Cleared here because yield break skips the reset at the end of
								// the method.
								fastStoreCheck = false;
								GameCenter.DeleteKey("tranid");
								PurchaseURL(pur_id);
								Debug.Log("Delete Trans!");
							}

							yield break;
						}

						if(GameCenter.zarinpal_method){

							// On the zarinpal_method path a reply needs status of at least 100, a
							// positive amount, and a non-null Authority and transaction; the
							// Authority must also equal the saved id, so a reply for another
							// transaction is not credited.
							if(factor_data.status >= 100 && factor_data.amount > 0
					   		&& factor_data.Authority != null && factor_data.transaction != null)
							{
						
								string transId_store = GameCenter.LoadGame("tranid","0");
						
							if(factor_data.Authority == transId_store){

								Debug.Log("[COMPLETED]: " +www.text);

								bool act = true;

								// Waits frame by frame until GameManager._interface exists,
								// because the package lookup and the coin grant below go through
								// it.
								while(act){
									if(GameManager._interface != null){
										act = false;
									}
									yield return new WaitForEndOfFrame();
								}
							
								// Builds a purC that passes CheckValidation: orderId and
								// purchaseToken both hold the saved id and payload is
								// payloadConst; the package name comes from the paid amount
								// through GetTomanPricePackage.
								purC purchase = new purC();
								purchase.orderId = transId_store;
								purchase.purchaseToken = transId_store;
								purchase.id = GetPackageName(GameManager._interface.GetTomanPricePackage(factor_data.amount));
								purchase.payload = payloadConst;
						
								InAppPurchaseCompleted(purchase);
								// The saved id is deleted after crediting, so the recheck on the
								// next launch cannot credit the same payment again.
								GameCenter.DeleteKey("tranid");
								paySus = true;
						

							}

							}else{
								Debug.Log("[ERROR]: TransID is " +www.text);
							}


						}else{
						// On the other path the reply needs status 1, a positive amount and a
						// transId equal to the saved id; the package comes from
						// GetRialPricePackage instead.
						if(factor_data.status == 1 && factor_data.amount > 0
						   && factor_data.transId != null)
						{
						
								string transId_store = GameCenter.LoadGame("tranid","0");
						
								if(factor_data.transId == transId_store){

									Debug.Log("[COMPLETED]: " +www.text);

									bool act = true;

									while(act){
											if(GameManager._interface != null){
												act = false;
											}
										yield return new WaitForEndOfFrame();
									}
							
									purC purchase = new purC();
									purchase.orderId = transId_store;
									purchase.purchaseToken = transId_store;
									purchase.id = GetPackageName(GameManager._interface.GetRialPricePackage(factor_data.amount));
									purchase.payload = payloadConst;
						
									InAppPurchaseCompleted(purchase);
									GameCenter.DeleteKey("tranid");
									paySus = true;
						
									
								}
						}else{
							Debug.Log("[ERROR]: TransID is " +www.text);
						}
						}

					}
					else
					{
							// A network error during a recheck shows nothing, because the code
							// below retries the purchase.
							if(!fastStoreCheck){
								SetMessageToError(www.error);
							}

						Debug.Log("[ERROR]: " +www.error);
					}

		// A recheck that credited nothing discards the saved id and starts the real purchase for
		// pur_id; a recheck that succeeded ends here without buying again.
		if(fastStoreCheck && !paySus){

			GameCenter.DeleteKey("tranid");
			PurchaseURL(pur_id);
			
		}

		fastStoreCheck = false;

	}

	/// <summary>
	/// Shows a single-button invalid-transaction dialog and, when GameManager exists, reports the
	/// failure through send_shop_detail.
	/// </summary>
	void TokenFailed(){

		msgClass msg_class = new msgClass ();
		msg_class.cancel_button = false;
		msg_class.message_id = "Null!";
		msg_class.title_text = "پیگیری خرید";
		msg_class.ok_button_text = "بستن";
		msg_class.description_text = "تراکنش وارد شده نامعتبر است.";
		MessageScript._message.ShowNewMessage(msg_class);

		if(GameManager._interface)
			GameManager._interface.send_shop_detail("ErrorInDirectShop_TokenFailed");

	}

	void SetMessageToInternetAccess(){
		
		msgClass msg_class = new msgClass ();
		msg_class.cancel_button = false;
		msg_class.message_id = "NoIntenetAccess";
		msg_class.title_text =  "فروشگاه سکه";
		msg_class.ok_button_text = "قبول";
		msg_class.description_text = "لطفا به اینترنت متصل شوید سپس مجددا تلاش کنید.";
		
		MessageScript._message.ShowNewMessage(msg_class);
		
	}

	/// <summary>
	/// Shows at most one dialog per PurchaseURL call, because currentPurchase is cleared once the
	/// dialog is shown; the raw error text is also sent through send_shop_detail.
	/// </summary>
	void SetMessageToError(string error)
	{

		if(!currentPurchase) return;
		
		msgClass msg_class = new msgClass ();
		msg_class.ok_button = true;
		msg_class.cancel_button = false;
		msg_class.message_id = "PurchaseError";
		msg_class.title_text = "پرداخت ناموفق";
		msg_class.ok_button_text = "بستن";
		msg_class.description_text = "پرداخت کامل انجام نشد!";
		MessageScript._message.ShowNewMessage(msg_class);

		currentPurchase = false;

		if(GameManager._interface)
		{
			GameManager._interface.send_shop_detail("ErrorInDirectShop: "+error);
		}

		
	}

	/// <summary>
	/// Two-button dialog asking the user to install the store app before buying coins.
	/// </summary>
	void SetMessageToNoBazaar(){
		
		msgClass msg_class = new msgClass ();
		msg_class.cancel_button = true;
		msg_class.message_id = "NoBazaarAccess";
		msg_class.title_text =  "خرید سکه";
		msg_class.cancel_button_text =  "بعدا";
		msg_class.ok_button_text = "قبول";
		msg_class.description_text = "برای خرید سکه از فروشگاه، بازار را نصب کنید.";
		
		MessageScript._message.ShowNewMessage(msg_class);
		
	}

	public void InAppPurchaseCancel()
	{

	}

	/// <summary>
	/// Unity calls this with true when the app goes to the background and false when it returns;
	/// the false value clears applicationPause and releases the wait in RequestURL.
	/// </summary>
	void OnApplicationPause(bool pauseStatus) {
	
		Debug.Log(pauseStatus);
	
		applicationPause = pauseStatus;
    }
	
	/// <summary>
	/// Inverse of GetPackageId: ids below 10 become "coins_0" plus the id (3 gives "coins_03"), 10
	/// and 11 become the special packs, and any id above 11 gives null.
	/// </summary>
	public string GetPackageName(int id)
	{
		string name_str = null;
		if(id < 10){
			name_str = "coins_0"+id;
		}
			
		if(id == 10){
			name_str = "specialcoins";
		}
		if(id == 11){
			name_str = "specialcoins02";
		}

		return name_str;
	}

	/// <summary>
	/// Strips the "coins_0" prefix and parses the rest, so "coins_05" gives 5; "specialcoins" gives
	/// 10, "specialcoins02" gives 11 and any other name 0.
	/// </summary>
	public int GetPackageId(string id_name)
	{
		int id = 0;

		if(id_name.Contains("coins_0")){
			id = int.Parse(id_name.Replace("coins_0",string.Empty));
		}else{
		   if(id_name == "specialcoins"){
				id = 10;
			}
		   if(id_name == "specialcoins02"){
				id = 11;
			}
		}

		return id;
	}




	/// <summary>
	/// Credits a validated purchase: maps its name to a package id, grants that package's coins,
	/// updates lifetime counters and reports the purchase to the server; an invalid purchase gets a
	/// dialog and an "InvalidPurchases" report.
	/// </summary>
	public void InAppPurchaseCompleted(purC purchase)
	{
		
		bool valid_pur = CheckValidation(purchase);

		if(valid_pur)
		{

				int id = GetPackageId(purchase.id);
				int g_coins = GameManager._interface.GetCoinsPackage(id);
				StartCoroutine(AddCoinsByShop(g_coins));

		if(id == 10)
		{
			// Package 10 also grants a hint offer.
			GameManager._interface.AddHintOffer(86400);
		}


				// purcu holds the lifetime purchased coin total, so 500 followed by a 200-coin
				// pack gives 700, and it is sent as a tag; priceCo counts purchases.
				int pur_coins = PlayerPrefs.GetInt("purcu",0);
				pur_coins+=g_coins;
				PlayerPrefs.SetInt("purcu",pur_coins);
				GameCenter.SendTag("CoinsPurchase",pur_coins);

				int all_pur = GameCenter.LoadGame("priceCo",0);
				all_pur++;
				GameCenter.SaveGame("priceCo",all_pur);

				// Passes the updated coin total, this purchase's coins, the package id and the
				// token.
				AddPurchaseToServer(pur_coins,g_coins,id,purchase.purchaseToken);

				if(GameManager._interface)
					GameManager._interface.send_shop_detail(purchase.id);

		}
		else
		{
				
				InvalidPurchaseMessage();
				if(GameManager._interface)
					GameManager._interface.send_shop_detail("InvalidPurchases");

		}

	}

	/// <summary>
	/// True once any coins have been bought, judged by the purcu total.
	/// </summary>
	public bool GetGamePay(){
		bool have_pur = false;
		int pur_coins = PlayerPrefs.GetInt("purcu",0);
		if(pur_coins > 0){
			have_pur = true;
		}
		return have_pur;
	}
	
	/// <summary>
	/// Shows the purchase-completed message, then after 0.15 s animates the coins and closes the
	/// shop and offer panels.
	/// </summary>
	public IEnumerator AddCoinsByShop(int coins){
		
		yield return new WaitForEndOfFrame();
		yield return new WaitForSeconds(0.05f);
		
		GameManager._interface.PurchaseCompletedMessage(coins);
		yield return new WaitForSeconds(0.15f);
		
		
		// The coin animation starts 1.5 units to the right of the message's coin display.
		Vector3 addPos = MessageScript._message.transformCoins.position+new Vector3(1.5f,0,0);
		StartCoroutine( GameManager._interface.AddCoins(coins,addPos,new Vector3(1.3f,1.3f,1.3f),true));
		
		GameManager._interface.openHiddenBookPanel = false;
		GameManager._interface.gameShopPanel.gameObject.SetActive(false);
		GameManager._interface.CloseUserOffer();
		GameManager._interface.CloseAllOffer();
	}
	
	public void InvalidPurchaseMessage(){
		
		msgClass msg_class = new msgClass ();
		msg_class.cancel_button = false;
		msg_class.message_id = "InvalidPurchase";
		msg_class.title_text =  "خرید سکه";
		msg_class.ok_button_text = "قبول";
		msg_class.description_text = "اشکال در خرید!";
		
		MessageScript._message.ShowNewMessage(msg_class);
		
	}

	/// <summary>
	/// Adds this package's price to the running tPrice total, then gathers purchase, progress and
	/// challenge data into a purData and posts it as JSON through sendSer.
	/// </summary>
	void AddPurchaseToServer(int all_pur, int cur_pur, int packge, string token){

		// priceCo was already incremented by InAppPurchaseCompleted, so now_pay is the count that
		// includes this purchase.
		int now_pay = GameCenter.LoadGame("priceCo",0);
		int buy_pade = GameManager._interface.GetPricePackage(packge);

		int total_pay = GameCenter.LoadGame("tPrice",0);
		total_pay+=buy_pade;
		
		GameCenter.SaveGame("tPrice",total_pay);

		sendSer ser_c = new sendSer();
		
		string serverPurchase = string.Empty;
		purData purD = new purData();
		purD.factor_data = factor_data;

		int days = PlayerPrefs.GetInt("dbc",0);
		store data_p = GameManager._interface.LoadJsonLevels();
		int video_ads = PlayerPrefs.GetInt("vads",0);
		int hint = PlayerPrefs.GetInt("glvl",0);
		string indate_data =  GameCenter.LoadGame("inDate",string.Empty);
		// Labels the screen the purchase came from: Menu or Challenge Menu from the main menu,
		// otherwise Level, Challenge or Replay Challenge.
		string where_is = "Level";
		if(GameManager._interface.mainMenu){
			where_is = "Menu";

			if(GameManager._interface.dailyChallenge_menu.gameObject.activeSelf){
				where_is = "Challenge Menu";
			}

		}else{
			where_is = "Level";
			if(GameCenter.challengeTimer){
				where_is = "Challenge";

				if(GameManager._interface.finishAllStepChallenge){
					where_is = "Replay Challenge";
				}
			}
		}


		purD.challenge_days = GameCenter.new_chtag.id;
		purD.replay_today = GameCenter.new_chtag.re_today;
		purD.replay_coins = GameCenter.new_chtag.re_coins;
		purD.replay_video = GameCenter.new_chtag.re_video;
		purD.today_score = GameCenter.new_chtag.day_score;
		purD.replay_score = GameCenter.new_chtag.score;
		purD.wins = GameCenter.new_chtag.win;
		purD.lost = GameCenter.new_chtag.lost;

		string last_offer = GameManager.hintCoins.ToString();

		purD.tips = hint;


		beltanix.Vector2 gWord = GameManager._interface.hiddenWordLevel;
		purD.word_level = gWord.b;
		purD.word_find = gWord.c;

		purD.token = token;
		purD.packageName = GetPackageName(packge);

		purD.coins_purchases = all_pur;
		purD.price_purchases = total_pay;
		purD.price_counter = now_pay;
		purD.buy = cur_pur;
		purD.price = buy_pade;
		// Packs the key figures into one readable line for the report.
		purD.name = packge+" -- [Price "+purD.price+
			"] -- [No "+now_pay+"] -- [Level "+data_p.allLv+"] -- [Hint "+hint+"] -- [Days "+
				days+"] -- [Video "+video_ads+"] -- [" 
					+where_is+"] -- [v"+(Application.version)+"] -- [Token "+token+"]"+"-- [Offer "+last_offer+"]";

		purD.coins = GameCenter.w_coins;
		purD.level = data_p.allLv;
		purD.days = days;
		purD.guid = GameCenter.onesignal_userid;
		purD.videoAds = video_ads;
		purD.version = "Version "+(Application.version);
		purD.date = System.DateTime.Now.ToString();
		purD.register_date = indate_data;
		purD.hash = "YOUR_PURCHASE_SECRET";
		
		// Building the JSON and starting the connection share one try block; on any exception only
		// a separator is logged and no report is sent.
		try
		{
			
			serverPurchase = JsonUtility.ToJson(purD, true);

		// The report endpoint depends on googleplay_support.
		if(GameCenter.googleplay_support){
			ser_c.Build("http://bg.gamehost.example/fandogh/Purchases/Purchase_GooglePlay.php","purchaseClass",serverPurchase);
		}else{
			ser_c.Build("http://bg.gamehost.example/fandogh/Purchases/Purchase.php","purchaseClass",serverPurchase);
		}
		
			StartCoroutine(ser_c.StartConnection());
			
		}catch{
			
			Debug.Log("-----------------------------------");
			
		}
		
	}

	/// <summary>
	/// Accepts only purchases that carry payloadConst and whose token and order id are longer than
	/// 2 characters and identical; a token of "12" fails the length rule.
	/// </summary>
	public bool CheckValidation(purC purchase)
	{
		bool valid_data = false;
		
		if(purchase.payload == payloadConst &&
	  	 purchase.purchaseToken.Length > 2 && purchase.orderId.Length > 2 &&
		 purchase.purchaseToken == purchase.orderId)
		{
			
			valid_data = true;
		}
		
		return valid_data;
	}

	/// <summary>
	/// Sends one analytics event per installed-app check, three checks half a second apart, and
	/// skips the whole run once the packx pref is 1.
	/// </summary>
	public IEnumerator send_billing_support(){

		int alreadySent = PlayerPrefs.GetInt("packx",0);

		if(alreadySent == 1){
			yield break;
		}

		yield return new WaitForEndOfFrame();
		bool installed = _inapp.bazaarBillingSupport();
		GameCenter.OnSendAnalyticsEvent("Markets_"+GameCenter.market_name, "Bazaar: "+installed.ToString(), null, -1);
		
		yield return new WaitForEndOfFrame();
		yield return new WaitForSeconds(0.5f);

		installed = _inapp.amirzaInAppInstalled();
		GameCenter.OnSendAnalyticsEvent("Markets_"+GameCenter.market_name, "Amirza: "+installed.ToString(), null, -1);

		yield return new WaitForEndOfFrame();
		yield return new WaitForSeconds(0.5f);
		
		installed = _inapp.kalamInAppInstalled();
		GameCenter.OnSendAnalyticsEvent("Markets_"+GameCenter.market_name, "Kalamatic: "+installed.ToString(), null, -1);

		// packx is set only after the last event, so a run that is interrupted repeats on the next
		// start.
		PlayerPrefs.SetInt("packx",1);
	}




	/// <summary>
	/// Activity and application context cached by SetupToast; SetupToast must run before ShowToast,
	/// which uses them.
	/// </summary>
	AndroidJavaObject currentActivity;
	AndroidJavaObject context;
	private string toastString;

	/// <summary>
	/// Checks through the Unity Android bridge whether PackageManager returns a launch intent for
	/// the package; a non-null intent counts as installed, and any exception yields false.
	/// </summary>
	public static bool IsAppInstalled(string bundleID) {
		try { 
			AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			
			AndroidJavaObject ca = up.GetStatic<AndroidJavaObject>("currentActivity");
			
			AndroidJavaObject packageManager = ca.Call<AndroidJavaObject>("getPackageManager");
			
			Debug.Log(" ********LaunchOtherApp ");
			AndroidJavaObject launchIntent = null;
			try
			{
				launchIntent = packageManager.Call<AndroidJavaObject>("getLaunchIntentForPackage", bundleID);
			}
			catch (System.Exception e)
			{
				Debug.Log("exception"+ e.Message);
			}
			
			if (launchIntent == null)
				return false;
			
			return true; 
		} catch { 
			return false; 
		} 
	}
	
	private void SetupToast(){
		AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
		context = currentActivity.Call<AndroidJavaObject>("getApplicationContext");
	}
	
	/// <summary>
	/// Stores the text and posts showToastInternal to the Android UI thread, where toasts must be
	/// created.
	/// </summary>
	public void ShowToast (string toastString) {
		this.toastString = toastString;
		currentActivity.Call("runOnUiThread", new AndroidJavaRunnable(showToastInternal));
	}
	
	/// <summary>
	/// Creates a short-duration Toast with the stored text and the cached context.
	/// </summary>
	void showToastInternal()
	{
		Debug.Log(this + ": Running on UI thread");
		
		AndroidJavaClass toastClass = new AndroidJavaClass("android.widget.Toast");
		AndroidJavaObject javaString = new AndroidJavaObject("java.lang.String",toastString);
		AndroidJavaObject toast = toastClass.CallStatic<AndroidJavaObject>("makeText",context,javaString,toastClass.GetStatic<int>("LENGTH_SHORT"));
		toast.Call("show");
	}








}
