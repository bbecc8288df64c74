/*
 * Runs the client side of one multiplayer card match that is held on a GameSparks backend. Start
 * subscribes to challenge and script messages, then sends a "load_ronda_challenge" event for the
 * challenge id stored in GlobalGameManager, and builds the hand, table slots, player rows and turn
 * text from the reply. After setup, GetMessages updates the table, hand, scores and banner text
 * from script messages keyed by ExtCode. The turn, win, loss and draw handlers update turn state
 * and end the match. Player rows are indexed by position in _playersIds, and table cards are
 * tracked through the RondaSlot on each entry of _tablaSlots.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.U2D;
using GameSparks.Core;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Api.Messages;
using SmartLocalization;
using ArabicSupport;
using GoogleMobileAds.Api;



namespace Obretia
{
    public class RondaGameManager : MonoBehaviour
    {

		/// <summary>
		/// Singleton reference, set by the first instance's Awake; any later instance destroys its
		/// own GameObject.
		/// </summary>
		public static RondaGameManager instance = null;
    	public SpriteAtlas _cardsAtlas;
    	public RectTransform _gamePanel;
    	public RectTransform _infoPanel;
    	public Text _textInfoPanel;
    	public RectTransform _endGamePanel;
    	public Text _endGameText;
    	public GameObject _rondaCardPrefab;
    	public Text _textInfoInGame;
    	/// <summary>
    	/// Set by the load reply and by turn messages: true when the next player id equals the
    	/// local player's id.
    	/// </summary>
    	public bool _myTurn;
    	public Text _specialMoveText;
    	public RectTransform _handViewContent;
    	public List<GameObject> _cardsInHand = new List<GameObject>();
    	public List<Text> _playersNames = new List<Text>();
    	public List<Text> _playersScores = new List<Text>();
    	public List<Image> _playersOnlineImgs = new List<Image>();
    	public List<Text> _playersRTLabels = new List<Text>();
    	/// <summary>
    	/// Player ids in row order. Index i here lines up with _playersNames, _playersScores,
    	/// _playersOnlineImgs and _playersRTLabels at i, and myFindIdx maps an id back to that
    	/// index. The local player is added first, so it is row 0.
    	/// </summary>
    	List<string> _playersIds = new List<string>();
    	/// <summary>
    	/// Table slots. Each carries a RondaSlot whose _free, _l and _n record whether a card sits
    	/// there and which card it is; GetNextFreeSlot fills them from the lowest index up.
    	/// </summary>
    	public List<Image> _tablaSlots = new List<Image>();
    	/// <summary>
    	/// Cards shown in the _derbaObj overlay over the last played table card. Set from the load
    	/// reply, "derba" messages and every turn message, and cleared on "newtable".
    	/// </summary>
    	public List<GSData> _derbaCards = new List<GSData>();
    	/// <summary>
    	/// The _l and _n of the last card dropped on the table, used to find the slot the _derbaObj
    	/// overlay goes over. Emptied when cards are eaten, on a new table, on a "reset" turn flag,
    	/// and after leaving derba.
    	/// </summary>
    	public string _lastPlayedCardL;
    	public string _lastPlayedCardN;
    	public RectTransform _derbaObj;
    	/// <summary>
    	/// Set by a "derba" message, so the next turn message with an empty derba list hides the
    	/// overlay once and clears the last played card.
    	/// </summary>
    	bool _justGotOuttaDerba;
    	/// <summary>
    	/// Set by the win, lose and draw handlers; once it is set, TurnTakenHandler ignores every
    	/// message.
    	/// </summary>
    	bool _matchEnded;
    	InterstitialAd _adInterstitial;

    	/// <summary>
    	/// Returns GS.Available. When the service is unavailable, it also swaps the game panel for
    	/// the info panel showing the localized "error" text; Start stops setup when this returns
    	/// false.
    	/// </summary>
    	public bool CheckConnectionStatus()
    	{
			if (!GS.Available) {
				_gamePanel.gameObject.SetActive(false);
				_textInfoPanel.text = ArabicFixer.Fix (SmartLocalization.LanguageManager.Instance.GetTextValue ("error"));
				_infoPanel.gameObject.SetActive (true);
			}
    		return GS.Available;
    	}

    	/// <summary>
    	/// Leaves the match: shows the interstitial if one is loaded, tells GlobalGameManager the
    	/// player is back from a game, and clears the loaded challenge id. It also restores
    	/// timeScale to 1, which the end handlers set to 0, and stops coroutines before loading
    	/// "MainScene".
    	/// </summary>
    	public void PressedCloseGame()
    	{
			ShowAd ();
			GlobalGameManager.instance._backFromGame = true;
    		GlobalGameManager.instance._loadedChallenge = string.Empty;
    		Time.timeScale = 1f;
    		StopAllCoroutines ();
			UnityEngine.SceneManagement.SceneManager.LoadScene ("MainScene");
    	}

    	/// <summary>
    	/// Returns from the info panel to the game panel.
    	/// </summary>
    	public void PressedBack()
    	{
    		_infoPanel.gameObject.SetActive (false);
			_gamePanel.gameObject.SetActive (true);
    	}

		void Awake ()
		{
			// Only the first instance becomes the singleton and sets up the interstitial and card
			// atlas; any later one destroys its own GameObject.
			if (instance == null) {
				instance = this;
				string adUnitId = "ca-app-pub-XXXXXXXXXXXXXXXX/XXXXXXXXXX";
				_adInterstitial = new InterstitialAd (adUnitId);
				_adInterstitial.OnAdFailedToLoad += HandleOnAdFailedToLoad;
				_adInterstitial.OnAdLoaded += HandleOnAdLoaded;
				AdRequest req = new AdRequest.Builder ().Build ();
				_adInterstitial.LoadAd (req);
				// Atlas 0 is used for the standard deck and atlas 1 otherwise. Every sprite below
				// is looked up in this atlas by the name "<l>_<n>".
				if (GlobalGameManager.instance._useStandardDeck) {
					_cardsAtlas = GlobalGameManager.instance._decks [0];
				} else {
					_cardsAtlas = GlobalGameManager.instance._decks [1];
				}
			} else {
				Destroy (gameObject);
			}
		}


		/// <summary>
		/// Requests a new ad as soon as a load fails, as long as the ad object exists, so each
		/// failure triggers another load.
		/// </summary>
		public void HandleOnAdFailedToLoad (object sender, AdFailedToLoadEventArgs args)
		{
			AdRequest req = new AdRequest.Builder ().Build ();
			if (_adInterstitial != null) {
				_adInterstitial.LoadAd (req);
			}
			Debug.Log ("failed load ad inter");

		}


		public void HandleOnAdLoaded (object sender, System.EventArgs args)
		{
			Debug.Log ("OnAdLoaded event received.inter");
		}

		/// <summary>
		/// Shows the ad only if loading has finished; otherwise leaving the game shows no ad.
		/// </summary>
		void ShowAd ()
		{
			if (_adInterstitial.IsLoaded ()) {
				_adInterstitial.Show ();
			}
		}

		/// <summary>
		/// Removes the static GameSparks listeners added in Start so this manager stops receiving
		/// messages after it is destroyed, then detaches and destroys the interstitial.
		/// </summary>
		void OnDestroy ()
		{
			ChallengeTurnTakenMessage.Listener -= TurnTakenHandler;
			ChallengeWonMessage.Listener -= WinHandler;
			ChallengeLostMessage.Listener -= LoseHandler;
			ChallengeDrawnMessage.Listener -= DrawHandler;
			ScriptMessage.Listener -= GetMessages;
			if (_adInterstitial != null) {
				_adInterstitial.OnAdFailedToLoad -= HandleOnAdFailedToLoad;
				_adInterstitial.OnAdLoaded -= HandleOnAdLoaded;
				_adInterstitial.Destroy ();
			}
		}

		/// <summary>
		/// Clears the banner text five seconds after a special-move message. Callers stop any
		/// running copy by name before starting a new one, so each new banner gets a full five
		/// seconds and is not cleared early by an older timer.
		/// </summary>
		IEnumerator TurnOffSpecialText ()
		{
			yield return new WaitForSeconds (5f);
			_specialMoveText.text = string.Empty;
			StopCoroutine ("TurnOffSpecialText");
		}
        
    	// Use this for initialization
    	void Start ()
    	{
			// Listeners are attached before the connection and challenge checks, so they stay
			// attached even when setup stops early; OnDestroy removes them.
			ChallengeTurnTakenMessage.Listener += TurnTakenHandler;
			ChallengeWonMessage.Listener += WinHandler;
			ChallengeLostMessage.Listener += LoseHandler;
			ChallengeDrawnMessage.Listener += DrawHandler;
			ScriptMessage.Listener += GetMessages;
    		if (!CheckConnectionStatus ())
				return;
    		// With no challenge id to load, shows the error panel instead of sending a request.
    		if (string.IsNullOrEmpty (GlobalGameManager.instance._loadedChallenge)) {
				_gamePanel.gameObject.SetActive (false);
				_textInfoPanel.text = ArabicFixer.Fix (SmartLocalization.LanguageManager.Instance.GetTextValue ("error"));
				_infoPanel.gameObject.SetActive (true);
				return;
    		}

            	// Everything below runs in the callback after the server replies, so the board
            	// stays empty until then. The reply's ScriptData supplies "hand", "tabla",
            	// "lastPlayedCard", "derbaCards", "playersData", "TRStatus", "nextPlayerId" and
            	// "nextPlayerName".
            	new LogEventRequest ().
						SetEventKey ("load_ronda_challenge").
	    				SetEventAttribute ("chal_id", GlobalGameManager.instance._loadedChallenge).
	    				Send ((response) => {
	    
	    					if (response.HasErrors) {
								_gamePanel.gameObject.SetActive (false);
								_textInfoPanel.text = ArabicFixer.Fix (SmartLocalization.LanguageManager.Instance.GetTextValue ("error"));
								_infoPanel.gameObject.SetActive (true);
								return;
	    					}
				
	    					// Each hand entry becomes a card object. Its RondaCard gets _l and _n,
	    					// and its image gets the atlas sprite named "<_l>_<_n>"; for example,
	    					// _l "A" with _n "3" picks sprite "A_3". The card is parented to the
	    					// hand view without keeping world position.
	    					foreach (GSData data in response.ScriptData.GetGSDataList("hand")) {
	    						GameObject newCard = Instantiate(_rondaCardPrefab);
				
	    						RondaCard thisCard = newCard.GetComponent<RondaCard>();
				
	    						thisCard._l = data.GetString("lwyen");
	    						thisCard._n = data.GetString("nemra");
				
	    						string lwnm = thisCard._l+"_"+thisCard._n;
				
	    						newCard.GetComponent<Image>().sprite = _cardsAtlas.GetSprite(lwnm);
				
	    						_cardsInHand.Add(newCard);
	    						newCard.transform.SetParent(_handViewContent.transform, false);
				
	    						newCard.SetActive(true);
	    					}
				
	    					// Each table card goes into the lowest free slot, which is marked
	    					// taken, given the card's _l and _n, and enabled so it appears.
	    					foreach (GSData data in response.ScriptData.GetGSDataList("tabla")){
				
	    						string lwnm = data.GetString("Lwyen")+"_"+data.GetString("Nemra");
	    						int slID = GetNextFreeSlot();
								_tablaSlots[slID].sprite = _cardsAtlas.GetSprite(lwnm);
				
	    						RondaSlot thisSlot = _tablaSlots[slID].GetComponent<RondaSlot>();
				
	    						thisSlot._free = false;
	    						thisSlot._l = data.GetString("Lwyen");
	    						thisSlot._n = data.GetString("Nemra");
				
	    						_tablaSlots[slID].enabled = true;
	    					}
				
	    					_lastPlayedCardL = response.ScriptData.GetGSData("lastPlayedCard").GetString("l");
	    					_lastPlayedCardN = response.ScriptData.GetGSData("lastPlayedCard").GetString("n");
				
					_derbaCards = response.ScriptData.GetGSDataList("derbaCards");
				
	    					// When derba cards exist, finds the first occupied slot holding the
	    					// last played card and moves _derbaObj over it. The overlay's children
	    					// are then filled in order with the derba cards' sprites, with child j
	    					// showing card j.
	    					if (_derbaCards.Count > 0){
	    						for (int i=0;i<_tablaSlots.Count;i++)	{
	    							RondaSlot thisSlot = _tablaSlots[i].GetComponent<RondaSlot>();
				
	    							if (thisSlot._free)
	    								continue;
	    							if (string.Equals(thisSlot._n, _lastPlayedCardN) && string.Equals(thisSlot._l, _lastPlayedCardL)){
	    								_derbaObj.position = thisSlot.transform.position;
				
	    								for (int j=0;j<_derbaCards.Count;j++){
	    									Image cImg = _derbaObj.GetChild(j).GetComponent<Image>();
	    									cImg.sprite = _cardsAtlas.GetSprite(_derbaCards[j].GetString("Lwyen")+"_"+_derbaCards[j].GetString("Nemra"));
	    									cImg.enabled = true;
	    								}
				
	    								break;
	    							}				
	    						}
	    					}
				
	    					// The local player takes row 0, using the globally stored id and
	    					// display name. Its score comes from the matching playersData entry as
	    					// "eaten/points"; for example, eaten 12 and points 3 show "12/3".
	    					_playersIds.Add(GlobalGameManager.instance._myId);
	    					_playersNames[0].text = GlobalGameManager.instance._myDispName;
				
	    					foreach (GSData playerData in response.ScriptData.GetGSDataList("playersData"))
	    					{
	    						string pid = playerData.GetString("id");
				
	    						if (string.Equals(pid, GlobalGameManager.instance._myId))
	    						{
	    							_playersScores[0].text = playerData.GetInt("eaten").ToString()+"/"+playerData.GetInt("points").ToString();
	    							break;
	    						}
	    					}
				
	    					// Other players fill rows 1, 2 and so on in reply order, skipping the
	    					// local player's entry, and _playersIds gets the same order. Each row
	    					// gets a name, an "eaten/points" score, a green or red online marker,
	    					// and is made visible.
	    					int index = 1;
	    					foreach (GSData playerData in response.ScriptData.GetGSDataList("playersData"))
	    					{
	    						if (string.Equals(playerData.GetString("id"), GlobalGameManager.instance._myId))
	    							continue;
				
	    						_playersIds.Add(playerData.GetString("id"));
	    						_playersNames[index].text = ArabicFixer.Fix(playerData.GetString("dispName"));
	    						_playersScores[index].text = playerData.GetInt("eaten").ToString()+"/"+playerData.GetInt("points").ToString();
	    						if (playerData.GetBoolean("online").Value == true)
	    							_playersOnlineImgs[index].color = Color.green;
	    						else
	    							_playersOnlineImgs[index].color = Color.red;
				
	    						_playersNames[index].gameObject.SetActive(true);
	    						_playersScores[index].gameObject.SetActive(true);
	    						_playersOnlineImgs[index].gameObject.SetActive(true);
	    						index++;
	    					}
				
	    					// TRStatus maps each player id to a localization key; each row shows
	    					// the localized text for its player's key.
	    					GSData TRDATA = response.ScriptData.GetGSData("TRStatus");
	    					for (int i=0;i<_playersIds.Count;i++){
	    						_playersRTLabels[i].text = ArabicFixer.Fix(SmartLocalization.LanguageManager.Instance.GetTextValue(TRDATA.GetString(_playersIds[i])));
	    						_playersRTLabels[i].gameObject.SetActive(true);
	    					}
				
	    					// Turn text and _myTurn come from comparing nextPlayerId with the
	    					// local id. For another player's turn, their name is appended.
	    					string nextPId = response.ScriptData.GetString ("nextPlayerId");
				
	    					if (string.Equals(GlobalGameManager.instance._myId, nextPId)) {
								_textInfoInGame.text = ArabicFixer.Fix (SmartLocalization.LanguageManager.Instance.GetTextValue ("ingameturn"));
	    						_myTurn = true;
	    					} else {
								_textInfoInGame.text = ArabicFixer.Fix (SmartLocalization.LanguageManager.Instance.GetTextValue ("ingameotherturn")) + " " + ArabicFixer.Fix (response.ScriptData.GetString ("nextPlayerName"));
	    						_myTurn = false;
	    					}
				
	    				});

    	}


		/// <summary>
		/// Linear scan that returns the index of the first slot whose RondaSlot is _free, or -1
		/// when every slot is taken. For example, with slots 0 and 1 taken and slot 2 free, it
		/// returns 2.
		/// </summary>
		int GetNextFreeSlot ()
		{
			int nextFreeID = -1;
			for (int i=0;i<_tablaSlots.Count;i++) {
				if (_tablaSlots [i].GetComponent<RondaSlot> ()._free) {
					nextFreeID = i;
					break;
				}
			}
			return nextFreeID;
		}

    	/// <summary>
    	/// Dispatches script messages by ExtCode. Every branch first drops messages whose
    	/// data.chal_id is not the loaded challenge, then acts only when HasErrors is false. The
    	/// first seven codes form one if/else chain; "lasthand", "Missa" and "newtable" are checked
    	/// separately after it.
    	/// </summary>
    	void GetMessages(ScriptMessage msg)
    	{

    		// "TR": each TRList entry sets the label of the row with the matching id to the
    		// localized text of its "TR" key. Ids not in _playersIds are skipped.
    		if (string.Equals(msg.ExtCode, "TR")) {
    			if (!string.Equals (msg.BaseData.GetGSData ("data").GetString ("chal_id"), GlobalGameManager.instance._loadedChallenge))
    				return;
    			if (!msg.HasErrors) {
    				List<GSData> TRList = msg.BaseData.GetGSData ("data").GetGSDataList ("TRList");
    				foreach (GSData data in TRList) {
    					string id = data.GetString ("id");
    					string tr = data.GetString ("TR");
    					int idx = myFindIdx (id);

    					if (idx != -1)
    						_playersRTLabels [idx].text = ArabicFixer.Fix (SmartLocalization.LanguageManager.Instance.GetTextValue (tr));
    				}
    			}
    		} else if (string.Equals(msg.ExtCode, "TRez")) {
    			// "TRez": for each matched player, appends a line made of the localized "RT" key,
    			// the row's name and the localized "wins" text. It then restarts the clear timer
    			// and refreshes every score row from data.scores, keyed by player id.
    			if (!string.Equals (msg.BaseData.GetGSData ("data").GetString ("chal_id"), GlobalGameManager.instance._loadedChallenge))
    				return;
    			if (!msg.HasErrors) {
    				List<GSData> TRReturn = msg.BaseData.GetGSData ("data").GetGSDataList ("TRezList");
    				foreach (GSData data in TRReturn) {
    					string id = data.GetString ("id");
    					string tr = data.GetString ("RT");
    					int idx = myFindIdx (id);
				
    					if (idx != -1) {
	    					_specialMoveText.text += "\n"+ArabicFixer.Fix(SmartLocalization.LanguageManager.Instance.GetTextValue(tr))+" "+_playersNames[idx].text+" "+ArabicFixer.Fix(SmartLocalization.LanguageManager.Instance.GetTextValue("wins"));
    					}
    				}
	    			// Restarting by name means only the newest five-second timer clears the
	    			// appended lines.
	    			StopCoroutine ("TurnOffSpecialText");
	    			StartCoroutine ("TurnOffSpecialText");
				
    				GSData scoreDATA = msg.BaseData.GetGSData ("data").GetGSData ("scores");
    				for (int i=0;i<_playersIds.Count;i++){
    					GSData pData = scoreDATA.GetGSData(_playersIds[i]);
	    				_playersScores[i].text = pData.GetInt("eaten").ToString()+"/"+pData.GetInt("points").ToString();
    				}
    			}
    		} else if (string.Equals(msg.ExtCode, "dropcard")) {

    			// "dropcard": records the played card as the last played card and places it in the
    			// lowest free table slot, the same way the load reply fills "tabla".
    			if (!string.Equals (msg.BaseData.GetGSData ("data").GetString ("chal_id"), GlobalGameManager.instance._loadedChallenge))
    				return;
    			if (!msg.HasErrors) {
    				GSData playedCard = msg.BaseData.GetGSData ("data").GetGSData ("card");
    				_lastPlayedCardL = playedCard.GetString ("Lwyen");
    				_lastPlayedCardN = playedCard.GetString ("Nemra");
    				string lwnm = _lastPlayedCardL + "_" + _lastPlayedCardN;
    				int slID = GetNextFreeSlot ();
					_tablaSlots [slID].sprite = _cardsAtlas.GetSprite (lwnm);
    				RondaSlot thisSlot = _tablaSlots [slID].GetComponent<RondaSlot>();
    				thisSlot._free = false;
    				thisSlot._l = _lastPlayedCardL;
    				thisSlot._n = _lastPlayedCardN;
					
    				_tablaSlots [slID].enabled = true;
    			}
    		} else if (string.Equals(msg.ExtCode, "9a3a")) {
    			// "9a3a": shows the winner name followed by the localized "wins" and "ka3a" texts.
    			// The name is passed through ArabicFixer only when _curLg is 2.
    			if (!string.Equals (msg.BaseData.GetGSData ("data").GetString ("chal_id"), GlobalGameManager.instance._loadedChallenge))
    				return;
    			if (!msg.HasErrors) {
    				string winnerName = msg.BaseData.GetGSData ("data").GetString ("winner");
    				if (GlobalGameManager.instance._curLg == 2) {
	    				winnerName = ArabicFixer.Fix (winnerName);
    				}
	    			_specialMoveText.text = winnerName + " " + ArabicFixer.Fix (SmartLocalization.LanguageManager.Instance.GetTextValue ("wins")) + " " + ArabicFixer.Fix (SmartLocalization.LanguageManager.Instance.GetTextValue ("ka3a"));
	    			StopCoroutine ("TurnOffSpecialText");
	    			StartCoroutine ("TurnOffSpecialText");
    			}
		
    		} else if (string.Equals (msg.ExtCode, "newhand")) {
    			// "newhand": clears every row's label, then adds the dealt cards to the hand the
    			// same way the load reply does. Cards already in the hand stay in place.
    			if (!string.Equals (msg.BaseData.GetGSData ("data").GetString ("chal_id"), GlobalGameManager.instance._loadedChallenge))
    				return;
    			if (!msg.HasErrors) {

    				for (int i=0;i<_playersIds.Count;i++){
    					_playersRTLabels[i].text = string.Empty;
    				}
				
    				List<GSData> newHand = msg.BaseData.GetGSData ("data").GetGSDataList ("newhand");
    				foreach (GSData data in newHand) {
    					GameObject newCard = Instantiate (_rondaCardPrefab);
				
    					RondaCard thisCard = newCard.GetComponent<RondaCard>();
				
    					thisCard._l = data.GetString ("Lwyen");
    					thisCard._n = data.GetString ("Nemra");
				
    					string lwnm = thisCard._l + "_" + thisCard._n;
				
					newCard.GetComponent<Image>().sprite = _cardsAtlas.GetSprite(lwnm);
    					_cardsInHand.Add (newCard);
    					newCard.transform.SetParent(_handViewContent.transform, false);
    					newCard.SetActive(true);
    				}
    			}
    
    		} else if (string.Equals (msg.ExtCode, "eatcards")) {
    			// "eatcards": each card in "serie" frees every occupied slot holding the same _l
    			// and _n, removing the sprite and hiding the image. The last played card is then
    			// emptied.
    			if (!string.Equals (msg.BaseData.GetGSData ("data").GetString ("chal_id"), GlobalGameManager.instance._loadedChallenge))
    				return;
    			if (!msg.HasErrors) {
    				List<GSData> series = msg.BaseData.GetGSData ("data").GetGSDataList ("serie");
    				foreach (GSData data in series) {
    					for (int i=0;i<_tablaSlots.Count;i++) {
    						RondaSlot thisSlot = _tablaSlots [i].GetComponent<RondaSlot> ();
    						if (thisSlot._free)
    							continue;
				
    						if (string.Equals (thisSlot._l, data.GetString ("Lwyen")) && string.Equals (thisSlot._n, data.GetString ("Nemra"))) {
								_tablaSlots [i].enabled = false;
								_tablaSlots [i].sprite = null;
    							thisSlot._free = true;
    							thisSlot._l = string.Empty;
    							thisSlot._n = string.Empty;
    						}
    					}
    				}
				
    				_lastPlayedCardL = string.Empty;
    				_lastPlayedCardN = string.Empty;
    			}	
    		} else if (string.Equals (msg.ExtCode, "derba")) {
    			// "derba": stores the new derba cards, moves the overlay onto the slot holding the
    			// last played card as in Start, and builds the banner.
    			if (!string.Equals (msg.BaseData.GetGSData ("data").GetString ("chal_id"), GlobalGameManager.instance._loadedChallenge))
    				return;
    			if (!msg.HasErrors) {
    				_derbaCards = msg.BaseData.GetGSData ("data").GetGSDataList ("cards");
    
    				for (int i=0;i<_tablaSlots.Count;i++)	{
    					RondaSlot thisSlot = _tablaSlots[i].GetComponent<RondaSlot>();
    
    					if (thisSlot._free)
    						continue;
    					if (string.Equals(thisSlot._n, _lastPlayedCardN) && string.Equals(thisSlot._l, _lastPlayedCardL)){
    						_derbaObj.position = thisSlot.transform.position;
				
    						for (int j=0;j<_derbaCards.Count;j++){
    							Image cImg = _derbaObj.GetChild(j).GetComponent<Image>();
    							cImg.sprite = _cardsAtlas.GetSprite(_derbaCards[j].GetString("Lwyen")+"_"+_derbaCards[j].GetString("Nemra"));
    							cImg.enabled = true;
    						}
				
    						break;
    					}
    				}
    
    				// A winner of "none" shows no winner; any other value becomes "<winner> :
    				// wins". The banner prefix depends on the card count: 1, 2 or 3 picks
    				// "derba1", "derba2" or "derba3", and any other count leaves the banner empty.
    				// For example, 2 cards and winner "P" give derba2 + " ! P : wins".
    				string derbaText = string.Empty;
    				string derbaWinner = msg.BaseData.GetGSData ("data").GetString ("winner");
    				if (string.Equals(derbaWinner, "none")){
    					derbaWinner = string.Empty;
    				} else {
	    				derbaWinner = derbaWinner +" : "+ ArabicFixer.Fix(SmartLocalization.LanguageManager.Instance.GetTextValue("wins"));
				}
    
    				if (_derbaCards.Count == 1){
    					derbaText = ArabicFixer.Fix(SmartLocalization.LanguageManager.Instance.GetTextValue("derba1"))+" ! "+derbaWinner;
    				} else if (_derbaCards.Count == 2){
    					derbaText = ArabicFixer.Fix(SmartLocalization.LanguageManager.Instance.GetTextValue("derba2"))+" ! "+derbaWinner;
    				} else if (_derbaCards.Count == 3){
    					derbaText = ArabicFixer.Fix(SmartLocalization.LanguageManager.Instance.GetTextValue("derba3"))+" ! "+derbaWinner;
    				}
    				_specialMoveText.text = derbaText;
    				StopCoroutine ("TurnOffSpecialText");
    				StartCoroutine ("TurnOffSpecialText");
    				// Lets TurnTakenHandler hide the overlay on the first later turn that has no
    				// derba cards.
    				_justGotOuttaDerba = true;
    			}	
    		}
    
    		// "lasthand": only shows its localized banner and restarts the clear timer.
    		if (string.Equals (msg.ExtCode, "lasthand")) {
    			if (!string.Equals (msg.BaseData.GetGSData ("data").GetString ("chal_id"), GlobalGameManager.instance._loadedChallenge))
    				return;
    			if (!msg.HasErrors) {
					_specialMoveText.text = ArabicFixer.Fix (SmartLocalization.LanguageManager.Instance.GetTextValue ("lasthand"));
					StopCoroutine ("TurnOffSpecialText");
					StartCoroutine ("TurnOffSpecialText");
    			}
    		}
    
    		// "Missa": shows the localized "missa" text, the winner and "wins", then clears every
    		// occupied table slot back to free with empty _l and _n.
    		if (string.Equals (msg.ExtCode, "Missa")) {
    			if (!string.Equals (msg.BaseData.GetGSData ("data").GetString ("chal_id"), GlobalGameManager.instance._loadedChallenge))
    				return;
    			if (!msg.HasErrors) {
    				string missaWinner = msg.BaseData.GetGSData ("data").GetString ("winner");
    				_specialMoveText.text = ArabicFixer.Fix(SmartLocalization.LanguageManager.Instance.GetTextValue("missa"))+ " ! "+ArabicFixer.Fix(missaWinner)+" " +ArabicFixer.Fix(SmartLocalization.LanguageManager.Instance.GetTextValue("wins"));
    				StopCoroutine ("TurnOffSpecialText");
    				StartCoroutine ("TurnOffSpecialText");
				
    				foreach(Image slot in _tablaSlots){
    					RondaSlot thisSlot = slot.GetComponent<RondaSlot>();
    					if (!thisSlot._free){
							slot.sprite = null;
							slot.enabled = false;
    						thisSlot._free = true;
    						thisSlot._l = string.Empty;
    						thisSlot._n = string.Empty;
    					}
    				}
				
    			}
    		}
    
    		// "newtable": shows the "newround" banner, deals the listed cards into free slots from
    		// the lowest index, then empties the last played card and the derba list.
    		if (string.Equals (msg.ExtCode, "newtable")) {
    			if (!string.Equals (msg.BaseData.GetGSData ("data").GetString ("chal_id"), GlobalGameManager.instance._loadedChallenge))
    				return;
    			if (!msg.HasErrors) {
    				List<GSData> table = msg.BaseData.GetGSData ("data").GetGSDataList ("table");
    				_specialMoveText.text = ArabicFixer.Fix (SmartLocalization.LanguageManager.Instance.GetTextValue ("newround"));
    				StopCoroutine ("TurnOffSpecialText");
    				StartCoroutine ("TurnOffSpecialText");
				
    				foreach (GSData data in table){
    					string nameF = data.GetString("Lwyen")+"_"+data.GetString("Nemra");
    					int slID = GetNextFreeSlot();
						_tablaSlots[slID].sprite = _cardsAtlas.GetSprite(nameF);
    					RondaSlot thisSlot = _tablaSlots[slID].GetComponent<RondaSlot>();
    					thisSlot._free = false;
    					thisSlot._l = data.GetString("Lwyen");
    					thisSlot._n = data.GetString("Nemra");
						_tablaSlots[slID].enabled = true;
    				}	
    
    				_lastPlayedCardL = string.Empty;
    				_lastPlayedCardN = string.Empty;
    				_derbaCards.Clear ();
    			}
    		}
    	}
    
    
    	/// <summary>
    	/// True if any slot's _n equals n. Only _n is compared, and free slots are scanned as well
    	/// as taken ones.
    	/// </summary>
    	public bool CanIEat(string n)
    	{
    		bool r = false;
    		for (int i=0;i<_tablaSlots.Count;i++){
    			RondaSlot thisSlot = _tablaSlots[i].GetComponent<RondaSlot>();
    			if (string.Equals(thisSlot._n, n))
    			{
    				r = true;
    				break;
    			}
    		}
    		return r;
    	}
    
    	/// <summary>
    	/// Returns the position of id in _playersIds, which is the row index for that player, or -1
    	/// if the id is not listed.
    	/// </summary>
    	int myFindIdx(string id)
    	{
    		int cnt = 0;
    		foreach (string s in _playersIds) {
    			if (string.Equals (s, id))
    				return cnt;
    			cnt++;
    		}
    		return -1;
    	}
    
    	/// <summary>
    	/// Ignores messages for other challenges and every turn after the match has ended. On
    	/// success it sets the turn text, refreshes each row's score from the challenge's
    	/// ScriptData "scores", and updates the last played card and derba state. On error it shows
    	/// the error panel.
    	/// </summary>
    	void TurnTakenHandler(ChallengeTurnTakenMessage msg) {
    		if (!string.Equals(msg.Challenge.ChallengeId, GlobalGameManager.instance._loadedChallenge))
    			return;
    		if (_matchEnded)
    			return;
    		if (!msg.HasErrors) {

    			string nextPlayerId = msg.Challenge.NextPlayer;
    			if (string.Equals (nextPlayerId, GlobalGameManager.instance._myId)) {
    				_myTurn = true;
					_textInfoInGame.text = ArabicFixer.Fix (SmartLocalization.LanguageManager.Instance.GetTextValue ("ingameturn"));
    			} else {
					_textInfoInGame.text = ArabicFixer.Fix (SmartLocalization.LanguageManager.Instance.GetTextValue ("ingameotherturn")) + " " + ArabicFixer.Fix (msg.ScriptData.GetString ("nextPName"));
    				_myTurn = false;
    			}
				
    			GSData scores = msg.Challenge.ScriptData.GetGSData ("scores");
    			for (int i=0;i<_playersIds.Count;i++){
    				_playersScores[i].text = scores.GetGSData(_playersIds[i]).GetInt("eaten").ToString()+"/"+scores.GetGSData(_playersIds[i]).GetInt("points").ToString();
    			}
				
    			// A missing "reset" flag reads as false through GetValueOrDefault.
    			bool resetLast = msg.ScriptData.GetBoolean ("reset").GetValueOrDefault ();
    			if (resetLast) {
    				_lastPlayedCardL = string.Empty;
    				_lastPlayedCardN = string.Empty;
    			}
			
    			// The overlay is hidden only on the first turn with an empty derba list after a
    			// "derba" message. Its first three children are hidden, the last played card is
    			// cleared, and the flag is reset so this happens once.
    			_derbaCards = msg.ScriptData.GetGSDataList ("derba");
    			if (_derbaCards.Count == 0 && _justGotOuttaDerba) {
    				for (int i=0;i<3;i++) {
						_derbaObj.GetChild(i).GetComponent<Image>().enabled = false;
    				}
    				_lastPlayedCardL = string.Empty;
    				_lastPlayedCardN = string.Empty;
    				_justGotOuttaDerba = false;
    			}
    		} else {
    			_gamePanel.gameObject.SetActive(false);
    			_textInfoPanel.text = ArabicFixer.Fix (SmartLocalization.LanguageManager.Instance.GetTextValue ("error"));
    			_infoPanel.gameObject.SetActive (true);
    			return;
    		}
    	}
    
    	/// <summary>
    	/// Win, lose and draw all mark the match ended, freeze Time.timeScale at 0 and switch to
    	/// the end panel with localized text; PressedCloseGame restores the time scale.
    	/// </summary>
    	void WinHandler(ChallengeWonMessage msg)
    	{
    		if (!string.Equals (msg.Challenge.ChallengeId, GlobalGameManager.instance._loadedChallenge))
    			return;
    		if (!msg.HasErrors) {
    			_matchEnded = true;
    			Time.timeScale = 0f;
    			_gamePanel.gameObject.SetActive (false);
    			_endGamePanel.gameObject.SetActive (true);
				_endGameText.text = ArabicFixer.Fix (SmartLocalization.LanguageManager.Instance.GetTextValue ("victory"));
    		}
    	}
    
    	/// <summary>
    	/// On a loss, the end text adds the winner's name on a new line after "defeat".
    	/// </summary>
    	void LoseHandler(ChallengeLostMessage msg)
    	{
    		if (!string.Equals (msg.Challenge.ChallengeId, GlobalGameManager.instance._loadedChallenge))
    			return;
    		if (!msg.HasErrors) {
    			_matchEnded = true;
    			Time.timeScale = 0f;
    			_gamePanel.gameObject.SetActive (false);
    			_endGamePanel.gameObject.SetActive (true);
    			_endGameText.text = ArabicFixer.Fix (SmartLocalization.LanguageManager.Instance.GetTextValue ("defeat"))+" \n " + ArabicFixer.Fix (msg.WinnerName);
    		}
    	}
    
    	/// <summary>
    	/// On a draw, the end text is only the localized "draw".
    	/// </summary>
    	void DrawHandler(ChallengeDrawnMessage msg)
    	{
    		if (!string.Equals (msg.Challenge.ChallengeId, GlobalGameManager.instance._loadedChallenge))
    			return;
    		if (!msg.HasErrors) {
    			_matchEnded = true;
    			Time.timeScale = 0f;
    			_gamePanel.gameObject.SetActive (false);
    			_endGamePanel.gameObject.SetActive (true);
    			_endGameText.text = ArabicFixer.Fix (SmartLocalization.LanguageManager.Instance.GetTextValue ("draw"));
    		}
    	}

    }
}
