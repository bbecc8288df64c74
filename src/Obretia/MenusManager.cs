/*
 * Runs the main menu of a turn-based multiplayer game: it authenticates the device with
 * GameSparks, then switches between panels for started, issued and open challenges, a leaderboard,
 * options, bot matches and decks. Each loader sends a GameSparks request and, in its callback,
 * hides _latestActivePanel, shows the new panel and records it; a failed request or lost
 * connection instead shows _infoPanel with an error text, which PressedBack undoes. The three
 * challenge lists share one pool of ten buttons built in Start; ResetButtons clears it before each
 * load, and _buttonIdxInList hands the buttons out in order. Player settings, the language index
 * and the challenge to open live on GlobalGameManager.instance, and visible strings come from
 * LanguageManager and are rewritten by OnLanguageChanged. Google Mobile Ads supplies a top banner
 * and a rewarded video, whose reward is claimed through a server event on the following frame.
 */
namespace Obretia
{
using ArabicSupport;
using System.Collections.Generic;
using GameSparks.Core;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using GoogleMobileAds.Api;
using SmartLocalization;
using UnityEngine.SceneManagement;
using UnityEngine.U2D;

/// <summary>
/// Scene-level menu controller. Buttons in the scene call its public Pressed*, Toggle* and Process*
/// methods, and most of them start with CheckConnectionStatus so that no request is sent while
/// GameSparks is unavailable.
/// </summary>
public class MenusManager : MonoBehaviour {
	/// <summary>
	/// Set by the first instance to run Awake; any later copy destroys its own GameObject, so only
	/// one controller owns the ad objects and the language subscription.
	/// </summary>
	public static MenusManager instance = null;
	public RectTransform _mainMenuPanel;
	public RectTransform _displayNamePanel;
	public RectTransform _titlePanel;
	public RectTransform _welcomePanel;
	public RectTransform _tutoPanel;
	public RectTransform _fbPanel;
	public RectTransform _botsPanel;
	/// <summary>
	/// Index of the next unused button in _buttonsOfChalLists while a list is filled; ResetButtons
	/// sets it back to 0, and each filled entry advances it by one.
	/// </summary>
	private byte _buttonIdxInList;
	/// <summary>
	/// Pool of ten challenge buttons made in Start and reused by the started, issued and find
	/// lists; a button is re-parented under whichever list content is being filled.
	/// </summary>
	private List<GameObject> _buttonsOfChalLists = new List<GameObject>();

	//START ELEMENTS FROM STARTED CHALS
	public Button _playChalButton;
	public RectTransform _chalStartedListContent;
	public Text _chalStartedDetailText;
	public Text _dispNameLabel;
	public Text _pageResultsStartedChals;
	/// <summary>
	/// Zero-based page number of the started-challenges list, not an entry count; the request
	/// multiplies it by 10, and the page label shows it plus one.
	/// </summary>
	private int _rezStartedChalsOffset;
	public Button _prevPageStartedButt;
	public Button _nextPageStartedButt;
	//END ELEMENTS FROM STARTED CHALS

	//START ELEMENTS FROM CREATE CHAL
	public RectTransform _createChallengesPanel;
	public Button _createChalButton;
	public Slider _endtimeSlide;
	public Slider _maxPSlider;
	public Text _valueSlideText;
	public Text _valueSlideMaxPText;
	public Text _gameTypeButtonText;
	public Text _gameTypeLabel;
	public RectTransform _gameTypePanel;
	public Text _createDosChalButtText;
	public Text _createRonda21ChalButtText;
	public Text _createRonda41ChalButtText;
	public RectTransform _chalListContent;
	public GameObject _chalButtonPrefab;
	public Text _chalDetailText;
	public Button _removeChalButton;
	/// <summary>
	/// Challenge whose button was last clicked in whichever list is showing; the loaders set it to
	/// null so that play, delete and join do nothing until a new pick is made.
	/// </summary>
	private ChallengeInfo _currentlySelectedChal;
	/// <summary>
	/// -1 means no game type has been chosen in the create form; 0, 1 and 2 are the three entries
	/// that HandleGameTypeSelection labels.
	/// </summary>
	public int _gameTypeSelected = -1;
	//END ELEMENTS FROM CREATE CHAL

	//START ELEMENTS FROM FIND CHAL
	public RectTransform _findChallengesPanel;
	public RectTransform _chalFindListContent;
	public Button _joinButton;
	public Text _chalDetailFindDetailText;
	public Text _pageResultsFindChals;
	/// <summary>
	/// Zero-based page number of the open-challenges list, handled the same way as
	/// _rezStartedChalsOffset.
	/// </summary>
	private long _rezChalsOffset;
	public Button _prevPageButt;
	public Button _nextPageButt;
	public Text _playerInfoFindChalText;
	public Button _playerInfoButton;
	//END ELEMENTS FROM FIND CHAL

	//START ELEMENTS FROM LEADERBOARD
	public RectTransform _statsPanel;
	public List<Text> _statsNamesList = new List<Text>();
	public List<Text> _statsPointsList = new List<Text>();
	public Text _myRankText;
	public Text _LDTypeButtonText;
	/// <summary>
	/// 0 selects the "dos_ld" leaderboard and 1 selects "ronda_ld"; PressedLDType cycles between
	/// them.
	/// </summary>
	private int _LDType;
	//END ELEMENTS FROM LEADERBOARD

	//START ELEMENTS FROM OPTIONS
	public RectTransform _optionsPanel;
	public Button _reqNewNameButton;
	//END ELEMENTS FROM OPTIONS

	//START DECKS
	public RectTransform _decksPanel;
	//END DECKS
	public RectTransform _infoPanel;
	public Text _textInfo;
	/// <summary>
	/// Panel currently shown in the content area; error handling hides it, and PressedBack shows it
	/// again, so each panel switch must update it.
	/// </summary>
	public RectTransform _latestActivePanel;
	private BannerView _adBanner;
	private RewardBasedVideoAd rewardBasedVideo;

	//TEXTS START
	public Text _titleText;
	public Text _connectText;
	public Text _howToText;
	public Text _ongoingText;
	public Text _welcomeLabelText;
	public Text _chalInfoHeaderText;
	public Text _createHeaderText;
	public Text _mychalsHeaderText;
	public Text _chalDetailsHeaderText;
	public Text _endDateLabelText;
	public Text _createButtonText;
	public Text _removeButtonText;
	public Text _waitingchalsText;
	public Text _chalDetailFindText;
	public Text _playerInfoText;
	public Text _joinButtonText;
	public Text _playerInfoButtonText;
	public Text _tutoStarted;
	public Text _tutoCreate;
	public Text _tutoFind;
	public Text _tutoRank;
	public Text _optionsText;
	public Text _toggCityText;
	public Text _toggCountryText;
	public Text _toggNotifsText;
	public Text _lgButtonText;
	public Text _dispNameText;
	public Text _submitButtonText;
	public Text _botsHeaderText;
	public Button _typeBotButt;
	public Button _NumBotButt;
	/// <summary>
	/// 0, 1 or 2 for dos, ronda 21 or ronda 41 in the bot form; PressedBotMatchType cycles it and
	/// PressedStartBotMatch reads it.
	/// </summary>
	private int _botMatchType;
	/// <summary>
	/// Extra players beyond two for a bot match, 0 to 2, so the match is sized 2 to 4.
	/// </summary>
	private int _numBots;
	public Text _fbLoginInviteText;
	//TEXTS END
	public SpriteAtlas _dalmenixPack;
	public Text _deckLabel;
	public Button _watchAdButt;
	public Button _changeDeckButt;
	/// <summary>
	/// Set by the reward event and consumed by Update, which calls getReward once and clears the
	/// flag.
	/// </summary>
	private bool _rewardPlayer;
	/// <summary>
	/// Images that show the sprites returned by getReward, filled in order, one per reward entry.
	/// </summary>
	public List<Image> _rewardImg = new List<Image>();

	/// <summary>
	/// Only the first instance builds the banner and loads the first rewarded video; a duplicate is
	/// destroyed before it creates anything, which is why OnDestroy checks both ad fields for null.
	/// </summary>
	private void Awake(){
		if(instance == null){
			instance = this;
			string bannerAdUnitId = "YOUR_BANNER_AD_UNIT_ID";
			// A smart banner at the top of the screen; its load handlers are attached before
			// LoadAd so that a first failure is already retried by HandleOnAdFailedToLoad.
			_adBanner = new BannerView(bannerAdUnitId, AdSize.SmartBanner, AdPosition.Top);
			_adBanner.OnAdLoaded += HandleOnAdLoaded;
			_adBanner.OnAdFailedToLoad += HandleOnAdFailedToLoad;
			AdRequest bannerRequest = new AdRequest.Builder().Build();
			_adBanner.LoadAd(bannerRequest);
			// RewardBasedVideoAd is a shared instance, so handlers are added here and removed in
			// OnDestroy to keep a destroyed menu from receiving its events.
			rewardBasedVideo = RewardBasedVideoAd.Instance;
			rewardBasedVideo.OnAdFailedToLoad += HandleRewardBasedVideoFailedToLoad;
			rewardBasedVideo.OnAdRewarded += HandleRewardBasedVideoRewarded;
			rewardBasedVideo.OnAdClosed += HandleRewardBasedVideoClosed;
			string rewardedAdUnitId = "YOUR_REWARDED_AD_UNIT_ID";
			AdRequest videoRequest = new AdRequest.Builder().Build();
			rewardBasedVideo.LoadAd(videoRequest, rewardedAdUnitId);
		}
		else{
			Destroy(gameObject);
		}
	}
	/// <summary>
	/// Requests the rewarded video again after any load failure, so WatchVideoAd can find one ready
	/// later.
	/// </summary>
	public void HandleRewardBasedVideoFailedToLoad(object sender, AdFailedToLoadEventArgs args){
		Debug.Log("HandleRewardBasedVideoFailedToLoad event received with message: " + args.Message);
		string rewardedAdUnitId = "YOUR_REWARDED_AD_UNIT_ID";
		AdRequest videoRequest = new AdRequest.Builder().Build();
		rewardBasedVideo.LoadAd(videoRequest, rewardedAdUnitId);
	}
	/// <summary>
	/// A shown video cannot be shown again, so closing it starts loading the next one.
	/// </summary>
	public void HandleRewardBasedVideoClosed(object sender, EventArgs args){
		Debug.Log("HandleRewardBasedVideoClosed event received");
		string rewardedAdUnitId = "YOUR_REWARDED_AD_UNIT_ID";
		AdRequest videoRequest = new AdRequest.Builder().Build();
		rewardBasedVideo.LoadAd(videoRequest, rewardedAdUnitId);
	}
	/// <summary>
	/// Only sets a flag; the server request and UI updates for the reward run from Update on the
	/// next frame, outside the ad event.
	/// </summary>
	public void HandleRewardBasedVideoRewarded(object sender, Reward args){
		string type = args.Type;
		double amount = args.Amount;
		Debug.Log("HandleRewardBasedVideoRewarded event received for " + amount.ToString() + " " + type);
		_rewardPlayer = true;
	}
	/// <summary>
	/// Claims a reward from the server through the "get_reward" event; the response carries a list
	/// of reward entries and an "unlock" string, and "yes" in that string also unlocks the deck.
	/// </summary>
	public void getReward(){
		// Images from an earlier reward are hidden first, so only as many stay visible as this
		// response returns.
		for(int i =0;i<_rewardImg.Count;i++){
			_rewardImg[i].gameObject.SetActive(false);
		}
		Debug.Log("outside response");
		new LogEventRequest()
			.SetEventKey("get_reward")
			.Send((response) => {
				if(!response.HasErrors){
					string unlock = response.ScriptData.GetString("unlock");
					List<GSData> rewards = response.ScriptData.GetGSDataList("reward");
					Debug.Log("unlock is : " + unlock);
					Debug.Log("in response, rez count : " + rewards.Count + "but rez is : ");
					// Image i receives reward i; the response is expected to hold no more entries
					// than _rewardImg has images.
					for(int i=0;i<rewards.Count;i++){
						// The sprite name joins two fields of the reward entry with an underscore.
						// For example, fields "A" and "B" give "A_B", which is looked up in
						// _dalmenixPack.
						string spriteName = rewards[i].GetString("Lwyen") + "_" + rewards[i].GetString("Nemra");
						Debug.Log("rew is : " + spriteName);
						_rewardImg[i].gameObject.SetActive(true);
						_rewardImg[i].sprite = _dalmenixPack.GetSprite(spriteName);
					}
					// The label changes to the reward text even when the list is empty; unlockDeck
					// below may overwrite it with the unlock text.
					_deckLabel.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("yourreward")) + " ! ";
					if(string.Equals(unlock,"yes")){
						unlockDeck();
					}
				}
				else{
					_latestActivePanel.gameObject.SetActive(false);
					_textInfo.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("error"));
					_infoPanel.gameObject.SetActive(true);
					_mainMenuPanel.gameObject.SetActive(false);
				}
			});
	}
	/// <summary>
	/// Shows the rewarded video only if one has finished loading; otherwise the "aderror" message
	/// replaces the current panel. The reward arrives later through HandleRewardBasedVideoRewarded.
	/// </summary>
	public void WatchVideoAd(){
		if(rewardBasedVideo.IsLoaded()){
			for(int i =0;i<_rewardImg.Count;i++){
				_rewardImg[i].gameObject.SetActive(false);
			}
			rewardBasedVideo.Show();
		}
		else{
			_latestActivePanel.gameObject.SetActive(false);
			_textInfo.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("aderror"));
			_infoPanel.gameObject.SetActive(true);
			_mainMenuPanel.gameObject.SetActive(false);
		}
	}
	/// <summary>
	/// Turns a reward flagged by the ad event into one getReward call; the flag is cleared right
	/// after, so one reward gives one request.
	/// </summary>
	private void Update(){
		if(_rewardPlayer){
			getReward();
			_rewardPlayer = false;
		}
	}
	/// <summary>
	/// Detaches every handler added in Awake and Start and destroys the banner, so none of them
	/// runs against this destroyed object.
	/// </summary>
	private void OnDestroy(){
		LanguageManager.Instance.OnChangeLanguage -= OnLanguageChanged;
		if(_adBanner != null){
			_adBanner.OnAdLoaded -= HandleOnAdLoaded;
			_adBanner.OnAdFailedToLoad -= HandleOnAdFailedToLoad;
			_adBanner.Destroy();
		}
		if(rewardBasedVideo != null){
			rewardBasedVideo.OnAdFailedToLoad -= HandleRewardBasedVideoFailedToLoad;
			rewardBasedVideo.OnAdRewarded -= HandleRewardBasedVideoRewarded;
			rewardBasedVideo.OnAdClosed -= HandleRewardBasedVideoClosed;
		}
	}
	public void HandleOnAdLoaded(object sender, EventArgs args){
		Debug.Log("OnAdLoaded event received. banner");
	}
	/// <summary>
	/// Retries the banner load on every failure, with no limit on the number of tries.
	/// </summary>
	public void HandleOnAdFailedToLoad(object sender, AdFailedToLoadEventArgs args){
		Debug.Log("failed load ad. banner");
		AdRequest bannerRequest = new AdRequest.Builder().Build();
		if(_adBanner != null){
			_adBanner.LoadAd(bannerRequest);
		}
	}
	/// <summary>
	/// Moves to the next language index in the order 0, 1, 2, 0 and asks the server to store its
	/// code with the "switch_lg" event. The local language changes only after success; on error the
	/// index is moved back one step, so 0 returns to 2.
	/// </summary>
	public void PressedChangeLanguage(){
		if(!CheckConnectionStatus()){
			return;
		}
		// Index 2 is the highest and wraps to 0; for example 1 becomes 2, and 2 becomes 0.
		if(GlobalGameManager.instance._curLg == 2){
			GlobalGameManager.instance._curLg = 0;
		}
		else{
			GlobalGameManager.instance._curLg++;
		}
		new LogEventRequest()
			.SetEventKey("switch_lg")
			.SetEventAttribute("lg",GlobalGameManager.instance._languagesCodesList[GlobalGameManager.instance._curLg])
			.Send((response) => {
				if(!response.HasErrors){
					// ChangeLanguage raises OnChangeLanguage, which runs OnLanguageChanged to
					// rewrite all menu texts.
					LanguageManager.Instance.ChangeLanguage(GlobalGameManager.instance._languagesCodesList[GlobalGameManager.instance._curLg]);
				}
				else{
					_latestActivePanel.gameObject.SetActive(false);
					_textInfo.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("error"));
					_infoPanel.gameObject.SetActive(true);
					_mainMenuPanel.gameObject.SetActive(false);
					if(GlobalGameManager.instance._curLg == 0){
						GlobalGameManager.instance._curLg = 2;
					}
					else{
						GlobalGameManager.instance._curLg--;
					}
				}
			});
	}
	/// <summary>
	/// Rewrites every localized label when LanguageManager changes language. Unlike Start, it also
	/// appends on or off to the three option toggles and chooses the deck texts from the current
	/// GlobalGameManager flags.
	/// </summary>
	private void OnLanguageChanged(LanguageManager lg){
		_titleText.text = ArabicFixer.Fix(lg.GetTextValue("appName"));
		_connectText.text = ArabicFixer.Fix(lg.GetTextValue("connect"));
		_ongoingText.text = ArabicFixer.Fix(lg.GetTextValue("ongoingHeader"));
		_welcomeLabelText.text = ArabicFixer.Fix(lg.GetTextValue("welcome"));
		_chalInfoHeaderText.text = ArabicFixer.Fix(lg.GetTextValue("challengeInfoHeader"));
		_howToText.text = ArabicFixer.Fix(lg.GetTextValue("howtoplay"));
		_createHeaderText.text = ArabicFixer.Fix(lg.GetTextValue("createchallenge"));
		_mychalsHeaderText.text = ArabicFixer.Fix(lg.GetTextValue("mychallenges"));
		_chalDetailsHeaderText.text = ArabicFixer.Fix(lg.GetTextValue("challengeInfoHeader"));
		_endDateLabelText.text = ArabicFixer.Fix(lg.GetTextValue("enddate"));
		_gameTypeButtonText.text = ArabicFixer.Fix(lg.GetTextValue("gametype"));
		_createDosChalButtText.text = ArabicFixer.Fix(lg.GetTextValue("dos"));
		_createRonda21ChalButtText.text = ArabicFixer.Fix(lg.GetTextValue("ronda")) + " 21 ";
		_createRonda41ChalButtText.text = ArabicFixer.Fix(lg.GetTextValue("ronda")) + " 41 ";
		// Slider labels are rebuilt from the sliders' current values, so a half-filled create form
		// keeps its numbers in the new language.
		_valueSlideText.text = " + " + _endtimeSlide.value.ToString() + " " + ArabicFixer.Fix(lg.GetTextValue("days"));
		_valueSlideMaxPText.text = ArabicFixer.Fix(lg.GetTextValue("players")) + " " + _maxPSlider.value.ToString();
		_createButtonText.text = ArabicFixer.Fix(lg.GetTextValue("create"));
		_removeButtonText.text = ArabicFixer.Fix(lg.GetTextValue("delete"));
		_waitingchalsText.text = ArabicFixer.Fix(lg.GetTextValue("waitingchallenges"));
		_chalDetailFindText.text = ArabicFixer.Fix(lg.GetTextValue("challengeInfoHeader"));
		_playerInfoText.text = ArabicFixer.Fix(lg.GetTextValue("playerinfo"));
		_joinButtonText.text = ArabicFixer.Fix(lg.GetTextValue("accept"));
		_playerInfoButtonText.text = ArabicFixer.Fix(lg.GetTextValue("playerinfo"));
		// Only for language index 2 (the index login gives to "ar") are the tutorial, options and
		// display-name texts passed through ArabicFixer.Fix; in the other languages these strings
		// are set unchanged.
		if(GlobalGameManager.instance._curLg==2){
			_tutoStarted.text = ArabicFixer.Fix(lg.GetTextValue("tutostarted"));
			_tutoCreate.text = ArabicFixer.Fix(lg.GetTextValue("tutocreate"));
			_tutoFind.text = ArabicFixer.Fix(lg.GetTextValue("tutofind"));
			_tutoRank.text = ArabicFixer.Fix(lg.GetTextValue("ranktuto"));
			_optionsText.text = ArabicFixer.Fix(lg.GetTextValue("optionstext"));
			_dispNameText.text = ArabicFixer.Fix(lg.GetTextValue("dispnametext"));
		}
		else{
			_tutoStarted.text = lg.GetTextValue("tutostarted");
			_tutoCreate.text = lg.GetTextValue("tutocreate");
			_tutoFind.text = lg.GetTextValue("tutofind");
			_tutoRank.text = lg.GetTextValue("ranktuto");
			_optionsText.text = lg.GetTextValue("optionstext");
			_dispNameText.text = lg.GetTextValue("dispnametext");
		}
		_reqNewNameButton.transform.GetChild(0).GetComponent<Text>().text = ArabicFixer.Fix(lg.GetTextValue("reqname"));
		if(GlobalGameManager.instance._showCity){
			_toggCityText.text = ArabicFixer.Fix(lg.GetTextValue("showcity")) + " : " + ArabicFixer.Fix(lg.GetTextValue("on"));
		}else{
			_toggCityText.text = ArabicFixer.Fix(lg.GetTextValue("showcity")) + " : " + ArabicFixer.Fix(lg.GetTextValue("off"));
		}
		if(GlobalGameManager.instance._showCountry){
			_toggCountryText.text = ArabicFixer.Fix(lg.GetTextValue("showcountry")) + " : " + ArabicFixer.Fix(lg.GetTextValue("on"));
		}else{
			_toggCountryText.text = ArabicFixer.Fix(lg.GetTextValue("showcountry")) + " : " + ArabicFixer.Fix(lg.GetTextValue("off"));
		}
		if(GlobalGameManager.instance._showNotifs){
			_toggNotifsText.text = ArabicFixer.Fix(lg.GetTextValue("notifications")) + " : " + ArabicFixer.Fix(lg.GetTextValue("on"));
		}else{
			_toggNotifsText.text = ArabicFixer.Fix(lg.GetTextValue("notifications")) + " : " + ArabicFixer.Fix(lg.GetTextValue("off"));
		}
		_lgButtonText.text = ArabicFixer.Fix(lg.GetTextValue("language"));
		_submitButtonText.text = ArabicFixer.Fix(lg.GetTextValue("submit"));
		_botsHeaderText.text = ArabicFixer.Fix(lg.GetTextValue("botsheader"));
		// The bot and leaderboard type buttons are set to the text of their first option here,
		// whatever _botMatchType, _numBots or _LDType hold.
		_typeBotButt.transform.GetChild(0).GetComponent<Text>().text = ArabicFixer.Fix(lg.GetTextValue("dos"));
		_NumBotButt.transform.GetChild(0).GetComponent<Text>().text = " 2 " + ArabicFixer.Fix(lg.GetTextValue("players"));
		_LDTypeButtonText.text = ArabicFixer.Fix(lg.GetTextValue("dos"));
		// After an unlock the deck label shows the congratulation text; otherwise it shows the
		// "wait4ad" text.
		if(GlobalGameManager.instance._deckUnlocked){
			_deckLabel.text = ArabicFixer.Fix(lg.GetTextValue("unlockgrats")) + " ! " ;
		}
		else{
			_deckLabel.text = ArabicFixer.Fix(lg.GetTextValue("wait4ad"));
		}
		_watchAdButt.transform.GetChild(0).GetComponent<Text>().text = ArabicFixer.Fix(lg.GetTextValue("watchad"));
		if(GlobalGameManager.instance._useStandardDeck){
			_changeDeckButt.transform.GetChild(0).GetComponent<Text>().text = ArabicFixer.Fix(lg.GetTextValue("classicdeck"));
		}
		else{
			_changeDeckButt.transform.GetChild(0).GetComponent<Text>().text = ArabicFixer.Fix(lg.GetTextValue("rachiddeck"));
		}
	}

	/// <summary>
	/// Subscribes to language changes, picks the starting panel and builds the button pool. When
	/// the scene is reopened after a game (_backFromGame), the title is skipped and login runs
	/// again at once; otherwise the title panel is the active one.
	/// </summary>
	private void Start(){
		LanguageManager.Instance.OnChangeLanguage += OnLanguageChanged;

		// The flag is cleared before PressedLogin so that this shortcut runs once per return from
		// a game.
		if(GlobalGameManager.instance._backFromGame){
			GlobalGameManager.instance._backFromGame = false;
			_titlePanel.gameObject.SetActive(false);
			_welcomePanel.gameObject.SetActive(true);
			_latestActivePanel = _welcomePanel;
			// The play button stays hidden until a started challenge is picked in
			// PressedStartedChallengeDetails.
			_playChalButton.gameObject.SetActive(false);
			PressedLogin();
		}
		else{
			_latestActivePanel = _titlePanel;
		}
		// Ten buttons are created inactive and without a parent; ten matches the page size of 10
		// that the list requests use.
		for(int i=0;i<10;i++){
			GameObject b = Instantiate(_chalButtonPrefab);
			b.SetActive(false);
			_buttonsOfChalLists.Add(b);
		}
		_gameTypePanel.gameObject.SetActive(false);
		_gameTypeSelected = -1;


		_titleText.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("appName"));
		_connectText.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("connect"));
		_ongoingText.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("ongoingHeader"));
		_chalInfoHeaderText.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("challengeInfoHeader"));
		_welcomeLabelText.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("welcome"));
		_howToText.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("howtoplay"));
		_createHeaderText.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("createchallenge"));
		_mychalsHeaderText.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("mychallenges"));
		_chalDetailsHeaderText.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("challengeInfoHeader"));
		_endDateLabelText.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("enddate"));
		_createButtonText.text = ArabicFixer.Fix (LanguageManager.Instance.GetTextValue ("create"));
		_removeButtonText.text = ArabicFixer.Fix (LanguageManager.Instance.GetTextValue ("delete"));
		_gameTypeButtonText.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("gametype"));
		_createDosChalButtText.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("dos"));
		_createRonda21ChalButtText.text =  ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("ronda")) + " 21 ";
		_createRonda41ChalButtText.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("ronda")) + " 41 " 		;

		_waitingchalsText.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("waitingchallenges"));
		_chalDetailFindText.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("challengeInfoHeader"));
		_playerInfoText.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("playerinfo"));
		_joinButtonText.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("accept"));
		_playerInfoButtonText.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("playerinfo"));

		if(GlobalGameManager.instance._curLg==2){
			_tutoStarted.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("tutostarted"));
			_tutoCreate.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("tutocreate"));
			_tutoFind.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("tutofind"));
			_tutoRank.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("ranktuto"));
			_optionsText.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("optionstext"));
			_dispNameText.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("dispnametext"));
		}
		else{
			_tutoStarted.text = LanguageManager.Instance.GetTextValue("tutostarted");
			_tutoCreate.text = LanguageManager.Instance.GetTextValue("tutocreate");
			_tutoFind.text = LanguageManager.Instance.GetTextValue("tutofind");
			_tutoRank.text = LanguageManager.Instance.GetTextValue("ranktuto");
			_optionsText.text = LanguageManager.Instance.GetTextValue("optionstext");
			_dispNameText.text = LanguageManager.Instance.GetTextValue("dispnametext");

		}


			// At this point the option toggles show only their names; PressedLogin appends on or
			// off once the stored preferences arrive.
			_reqNewNameButton.transform.GetChild(0).GetComponent<Text>().text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("reqname"));

			_toggCityText.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("showcity"));

			_toggCountryText.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("showcountry"));
			_toggNotifsText.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("notifications"));
			_lgButtonText.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("language"));
			_submitButtonText.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("submit"));
			_botsHeaderText.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("botsheader")); 
			_LDTypeButtonText.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("dos"));


		if(GlobalGameManager.instance._deckUnlocked){
			_deckLabel.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("unlockgrats")) + " ! " ;
		}
		else{
			_deckLabel.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("wait4ad"));
		}
			_watchAdButt.transform.GetChild(0).GetComponent<Text>().text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("watchad"));


		if(GlobalGameManager.instance._useStandardDeck){
			_changeDeckButt.transform.GetChild(0).GetComponent<Text>().text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("classicdeck"));
		}
		else{
			_changeDeckButt.transform.GetChild(0).GetComponent<Text>().text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("rachiddeck"));
		}
	}
	/// <summary>
	/// Returns all ten pooled buttons to an empty state: click listeners removed, ChallengeInfo
	/// fields blanked, accepted names cleared, label emptied, parent detached and the object
	/// hidden. Each list loader calls it first, so buttons from one list never appear in another
	/// and _buttonIdxInList starts again at 0.
	/// </summary>
	private void ResetButtons(){
		for(int i=0;i<10;i++){
			// Without this, a reused button would keep the detail handler of the list it last
			// belonged to as well as the new one.
			_buttonsOfChalLists[i].GetComponent<Button>().onClick.RemoveAllListeners();
			ChallengeInfo ci = _buttonsOfChalLists[i].GetComponent<ChallengeInfo>();
			ci._challengerId = string.Empty;
			ci._id = string.Empty;
			ci._maxPlayers = 0;
			ci._state = string.Empty;
			ci._gameType = string.Empty;
			ci._challengerName = string.Empty;
			ci._endDate = DateTime.Now;
			ci._nextPlayerId = string.Empty;
			ci._acceptedNames.Clear();

			_buttonsOfChalLists[i].transform.GetChild(0).GetComponent<Text>().text = string.Empty;
			// SetParent(null) removes the button from the list content it was under; the next
			// loader re-parents only the buttons it fills.
			_buttonsOfChalLists[i].transform.SetParent(null);
			_buttonsOfChalLists[i].SetActive(false);
			_buttonIdxInList= 0;
		}
	}
	/// <summary>
	/// Returns whether GameSparks is available; when it is not, it also replaces the current panel
	/// and the main menu with the error info panel, so callers only need to return.
	/// </summary>
	public bool CheckConnectionStatus(){		
		if(!GS.Available){
			_latestActivePanel.gameObject.SetActive(false);
			_textInfo.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("error"));
			_infoPanel.gameObject.SetActive(true);

			_mainMenuPanel.gameObject.SetActive(false);

		}

		return GS.Available;
	}
	/// <summary>
	/// Closes the info panel and shows _latestActivePanel again; the main menu comes back only when
	/// that panel is not the title, because errors before login happen over the title screen.
	/// </summary>
	public void PressedBack(){
		_infoPanel.gameObject.SetActive(false);
		_latestActivePanel.gameObject.SetActive(true);
		if(_latestActivePanel != _titlePanel){
			_mainMenuPanel.gameObject.SetActive(true);
		}
	}
	public void QuitApp(){
		GS.ShutDown();
		Application.Quit();
	}
	/// <summary>
	/// Cycles _LDType between 0 and 1 and reloads the matching leaderboard; 1 becomes 2, which
	/// wraps to 0.
	/// </summary>
	public void PressedLDType(){
		_LDType++;
		if(_LDType >= 2){
			_LDType = 0;
		}
		if(_LDType == 0){
			_LDTypeButtonText.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("dos"));
			LoadLeaderboard(_LDType);
		}else if(_LDType == 1){
			_LDTypeButtonText.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("ronda"));
			LoadLeaderboard(_LDType);
		}
	}


	/// <summary>
	/// Authenticates with DeviceAuthenticationRequest and, on success, applies the player data in
	/// the response: display name, id, city, country, notification and deck preferences, rename
	/// permission, deck unlock and language. It ends by loading the first page of started
	/// challenges.
	/// </summary>
	public void PressedLogin(){
		if(!CheckConnectionStatus()){
			return;
		}
		new DeviceAuthenticationRequest().Send((response) => {

			if(response.HasErrors){

			 	_latestActivePanel.gameObject.SetActive(false);
			 	_textInfo.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("error"));
			 	_infoPanel.gameObject.SetActive(true);
			 	_mainMenuPanel.gameObject.SetActive(false);
			 	return;
			}
			
			string gameVersion = response.ScriptData.GetString("version");
		// Login goes on only when the "version" string in the response equals one of these two
		// values; any other value, including a missing one, shows the "version" message and stops.
		if(!string.Equals(gameVersion,"0.22") && !string.Equals(gameVersion,"0.25")){
			_latestActivePanel.gameObject.SetActive(false);
			_textInfo.text = ArabicFixer.Fix(SmartLocalization.LanguageManager.Instance.GetTextValue("version"));
			_infoPanel.gameObject.SetActive(true);
			_mainMenuPanel.gameObject.SetActive(false);
		 	return;
		}


			_latestActivePanel.gameObject.SetActive(false);
			_mainMenuPanel.gameObject.SetActive(true);
			// The display name is stored already passed through ArabicFixer.Fix, so later readers
			// of _myDispName get the display form.
			GlobalGameManager.instance._myDispName = ArabicFixer.Fix(response.DisplayName);
			_dispNameLabel.text = GlobalGameManager.instance._myDispName;
			_welcomePanel.gameObject.SetActive(true);
			_latestActivePanel = _welcomePanel;
			

			GSData playerPrefs = response.ScriptData.GetGSData("prefs");
			GlobalGameManager.instance._myId = playerPrefs.GetString("_id");
			// The city and country preferences arrive as integers, and only 1 means shown;
			// notifications and deck come as booleans, and a missing value counts as false.
			GlobalGameManager.instance._showCity = playerPrefs.GetInt("showCity")==1;
			GlobalGameManager.instance._showCountry = playerPrefs.GetInt("showCountry")==1;
			GlobalGameManager.instance._showNotifs = response.ScriptData.GetBoolean("notifs").GetValueOrDefault();
			GlobalGameManager.instance._useStandardDeck = response.ScriptData.GetBoolean("stdDeck").GetValueOrDefault();

			if(GlobalGameManager.instance._showCity){
				_toggCityText.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("showcity")) + " : " + ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("on")); 
			}else{
				_toggCityText.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("showcity")) + " : " + ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("off"));
			}
			if(GlobalGameManager.instance._showCountry){
				_toggCountryText.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("showcountry")) + " : " + ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("on")); 
			}else{
				_toggCountryText.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("showcountry")) + " : " + ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("off"));
			}

			if(GlobalGameManager.instance._showNotifs){
				_toggNotifsText.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("notifications")) + " : " + ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("on"));
			}else{
				_toggNotifsText.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("notifications")) + " : " + ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("off"));
			}

			//changement dispname
			GlobalGameManager.instance._canResetName = playerPrefs.GetBoolean("canResetName").Value;
			
			if(GlobalGameManager.instance._canResetName){
				_reqNewNameButton.interactable = true;
			}
			else{
				_reqNewNameButton.interactable = false;
			}
			//changement dispname fin

			//fin prefs

			//unlock
			if(!string.IsNullOrEmpty(response.ScriptData.GetString("unlock"))){
				GlobalGameManager.instance._deckUnlocked = true;
				unlockDeck();
			}
			//fin unlock

			string lg = response.ScriptData.GetString("lg");
			if(string.Equals(lg,"en")){
				GlobalGameManager.instance._curLg = 0;
			}else if(string.Equals(lg,"fr")){
				GlobalGameManager.instance._curLg = 1;
			}else if(string.Equals(lg,"ar")){
				GlobalGameManager.instance._curLg = 2;
			}
			// ChangeLanguage triggers OnLanguageChanged, which rewrites the labels with the
			// preferences just read.
			LanguageManager.Instance.ChangeLanguage(GlobalGameManager.instance._languagesCodesList[GlobalGameManager.instance._curLg]);
			LoadMyStartedChallenges(0);

		});
	}
	/// <summary>
	/// Routes a main-menu button index to its panel. 0, 1, 2 and 3 load server data and switch
	/// panels in their callbacks; 4, 5 and 7 switch at once; 6 and any other value do nothing.
	/// </summary>
	public void ProcessMenu(int selection){
		switch(selection){
			case 0:{//mes defis encours
				// Opening a list from the menu always starts it on its first page.
				_rezStartedChalsOffset = 0;
				LoadMyStartedChallenges(_rezStartedChalsOffset);
				break;
			}
			case 1:{//creer un defi
				LoadMyIssuedChallenges();
				break;
			}
			case 2:{//rejoindre un défi
				_rezChalsOffset = 0;
				LoadEligibleChallenges(_rezChalsOffset);
				break;
			}
			case 3:{
				_LDType = 0;
				LoadLeaderboard(_LDType);
				break;
			}
			case 4:{
				_latestActivePanel.gameObject.SetActive(false);
				_optionsPanel.gameObject.SetActive(true);
				_latestActivePanel = _optionsPanel;
				break;
			}
			case 5:{
				_latestActivePanel.gameObject.SetActive(false);
				_botsPanel.gameObject.SetActive(true);
				_latestActivePanel = _botsPanel;
				// Opening the bot panel resets it to dos with two players and sets the button
				// texts to match.
				_numBots = 0;
				_botMatchType = 0;
				_typeBotButt.transform.GetChild(0).GetComponent<Text>().text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("dos"));
				_NumBotButt.transform.GetChild(0).GetComponent<Text>().text = " 2 " + ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("players"));
				break;
			}
			// The deck panel refreshes its labels from the current flags and hides leftover reward
			// images before it is shown.
			case 7:{
				if(!CheckConnectionStatus()){
					return;
				}
				for(int i =0;i<_rewardImg.Count;i++){
					_rewardImg[i].gameObject.SetActive(false);
				}
				if(GlobalGameManager.instance._useStandardDeck){
					_changeDeckButt.transform.GetChild(0).GetComponent<Text>().text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("classicdeck"));
				}
				else{
					_changeDeckButt.transform.GetChild(0).GetComponent<Text>().text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("rachiddeck"));
				}
				if(GlobalGameManager.instance._deckUnlocked){
					_deckLabel.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("unlockgrats")) + " ! " ;
				}
				else{
					_deckLabel.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("wait4ad"));
				}
				_latestActivePanel.gameObject.SetActive(false);
				_decksPanel.gameObject.SetActive(true);
				_latestActivePanel = _decksPanel;
				break;
			}
			default:
				break;
		}
	}
	/// <summary>
	/// Fills the leaderboard panel from two requests sent together: one for the top three entries
	/// of the chosen board and one for the player's own entry. Their callbacks may arrive in either
	/// order; only the first switches panels.
	/// </summary>
	private void LoadLeaderboard(int ldtype){
		if(!CheckConnectionStatus()){
			return;
		}

		// The yellow of the player's own row is cleared too, so it marks no other player later.
		foreach(Text t in _statsNamesList){
			t.text = string.Empty;
			t.color = Color.black;
		}
		foreach(Text t in _statsPointsList){
			t.text = string.Empty;
			t.color = Color.black;
		}
		_myRankText.text = string.Empty;

		string ld = string.Empty;
		// ldtype 0 maps to "dos_ld" and 1 to "ronda_ld"; any other value leaves the short code
		// empty.
		if(ldtype == 0){
			ld = "dos_ld";
		}else if(ldtype == 1){
			ld = "ronda_ld";
		}

		new LeaderboardDataRequest()
			.SetLeaderboardShortCode(ld)
			.SetEntryCount(3)
			.Send((response) => {
        	if (!response.HasErrors) {
        		_latestActivePanel.gameObject.SetActive(false);
				_statsPanel.gameObject.SetActive(true);
				_latestActivePanel = _statsPanel;
 		        // Rows are filled in the order the response lists them, starting at row 0; rows
 		        // without an entry stay empty from the clearing above.
 		        int i = 0;
				foreach(var entry in response.Data){
            		bool myself = false;
					// An entry is the player's own when its user id equals the id stored at login;
					// that row's name and points turn yellow.
					if(string.Equals(entry.UserId,GlobalGameManager.instance._myId)){
						myself=true;
					}
					_statsNamesList[i].text = ArabicFixer.Fix(entry.UserName);
					if(myself){
						_statsNamesList[i].color = Color.yellow;
					}
					_statsPointsList[i].text = entry.JSONData["points"].ToString();
					if(myself){
						_statsPointsList[i].color = Color.yellow;
					}
            		i++;
        		}
    		} else {
				_latestActivePanel.gameObject.SetActive(false);
				_textInfo.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("error"));
				_infoPanel.gameObject.SetActive(true);
				_mainMenuPanel.gameObject.SetActive(false);
    		}
		});
		List<string> lst = new List<string>();
		lst.Add(ld);
		new GetLeaderboardEntriesRequest()
			.SetLeaderboards(lst).Send((response)=>{
				if(!response.HasErrors){
        			// Rank, name and points are read from the block keyed by the board's short
        			// code in the response data.
        			string rank = response.BaseData.GetGSData(ld).GetInt("rank").ToString();
        			string myName = response.BaseData.GetGSData(ld).GetString("userName");
        			string score = response.BaseData.GetGSData(ld).GetInt("points").ToString();
        			
        			// An empty user name in that block means the player has no entry on this
        			// board, shown as the "notranked" text.
        			if(!string.IsNullOrEmpty(myName)){
						_myRankText.text = ArabicFixer.Fix(myName) + " " + ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("yourrank")) + " " + rank + " ! \n" + 
						ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("yourscore")) + "  " + score + " ! " ;
        			}
        			else{
        				_myRankText.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("notranked"));
        			}
    			}
				else{
					_latestActivePanel.gameObject.SetActive(false);
					_textInfo.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("error"));
					_infoPanel.gameObject.SetActive(true);
					_mainMenuPanel.gameObject.SetActive(false);
				}			
		});
	}

	public void PressedReqNewName(){
		_latestActivePanel.gameObject.SetActive(false);
		_displayNamePanel.gameObject.SetActive(true);
		_latestActivePanel = _displayNamePanel;
	}
	/// <summary>
	/// Sends the text of the InputField on the panel's second child with the "request_name" event.
	/// An empty field sends nothing, and the panel stays open. After success the rename button is
	/// disabled and the options panel returns.
	/// </summary>
	public void ProcessDisplayName(){
		if(!CheckConnectionStatus()){
			return;
		}
		
		string newDispName = _displayNamePanel.transform.GetChild(1).GetComponent<InputField>().text;
		if(string.IsNullOrEmpty(newDispName)){

		}
		else{
			new LogEventRequest()
				.SetEventKey("request_name")
				.SetEventAttribute("dispname",newDispName)
				.Send((response) => {
				if(!response.HasErrors){
					_latestActivePanel.gameObject.SetActive(false);
					_reqNewNameButton.interactable = false;
					_optionsPanel.gameObject.SetActive(true);
					_latestActivePanel = _optionsPanel;
					}
					else{
						_latestActivePanel.gameObject.SetActive(false);
						_textInfo.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("error"));
						_infoPanel.gameObject.SetActive(true);
						_mainMenuPanel.gameObject.SetActive(false);
					}
				});
		}
	}
	/// <summary>
	/// Flips the local country flag first and sends it as 1 or 0 with "toggle_country"; on success
	/// the label shows the new state, and on error the flag is flipped back so it matches the
	/// label, which was never changed.
	/// </summary>
	public void ToggleShowCountry(){
		if(!CheckConnectionStatus()){
			return;
		}
		GlobalGameManager.instance._showCountry = !GlobalGameManager.instance._showCountry;
		byte val;
		if(GlobalGameManager.instance._showCountry){
			val = 1;
		}
		else{
			val = 0;
		}
		new LogEventRequest()
			.SetEventKey("toggle_country")
			.SetEventAttribute("val",val)
			.Send((response) => {
				if(!response.HasErrors){
					if(GlobalGameManager.instance._showCountry){
						_toggCountryText.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("showcountry")) + " : " + ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("on"));
					}
					else{
						_toggCountryText.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("showcountry")) + " : " + ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("off"));
					}
				}
				else{
					GlobalGameManager.instance._showCountry = !GlobalGameManager.instance._showCountry;
					_latestActivePanel.gameObject.SetActive(false);
					_textInfo.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("error"));
					_infoPanel.gameObject.SetActive(true);
					_mainMenuPanel.gameObject.SetActive(false);
				}
			});
	}
	/// <summary>
	/// Same pattern as ToggleShowCountry, for the city flag and the "toggle_city" event.
	/// </summary>
	public void ToggleShowCity(){
		if(!CheckConnectionStatus()){
			return;
		}
		GlobalGameManager.instance._showCity = !GlobalGameManager.instance._showCity;
		byte val;
		if(GlobalGameManager.instance._showCity){
			val = 1;
		}
		else{
			val = 0;
		}
		new LogEventRequest()
			.SetEventKey("toggle_city")
			.SetEventAttribute("val",val)
			.Send((response) => {
				if(!response.HasErrors){
					if(GlobalGameManager.instance._showCity){
						 _toggCityText.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("showcity")) + " : " + ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("on"));
					}
					else{
						 _toggCityText.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("showcity")) + " : " + ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("off"));
					}
				}
				else{
					GlobalGameManager.instance._showCity = !GlobalGameManager.instance._showCity;
					_latestActivePanel.gameObject.SetActive(false);
					_textInfo.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("error"));
					_infoPanel.gameObject.SetActive(true);
					_mainMenuPanel.gameObject.SetActive(false);
				}	
			});
	}
	/// <summary>
	/// Same pattern as the other toggles, but it also returns without a message when no Firebase
	/// token has been stored.
	/// </summary>
	public void ToggleShowNotifs(){
		if(!CheckConnectionStatus() || string.IsNullOrEmpty(GlobalGameManager.instance._firebaseToken)){
			return;
		}
		GlobalGameManager.instance._showNotifs = !GlobalGameManager.instance._showNotifs;
		byte val;
		if(GlobalGameManager.instance._showNotifs){
			val = 1;
		}
		else{
			val = 0;
		}
		new LogEventRequest()
			.SetEventKey("toggle_notifs")
			.SetEventAttribute("val",val)
			.Send((response) => {
				if(!response.HasErrors){
					if(GlobalGameManager.instance._showNotifs){
						 _toggNotifsText.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("notifications")) + " : " + ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("on"));
					}
					else{
						 _toggNotifsText.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("notifications")) + " : " + ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("off"));
					}
				}
				else{
					GlobalGameManager.instance._showNotifs = !GlobalGameManager.instance._showNotifs;
					_latestActivePanel.gameObject.SetActive(false);
					_textInfo.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("error"));
					_infoPanel.gameObject.SetActive(true);
					_mainMenuPanel.gameObject.SetActive(false);
				}	
			});
	}
	/// <summary>
	/// Label for the end-time slider, for example " + 3 days" when the slider is at 3 and the
	/// language is English.
	/// </summary>
	public void ValueEndTimeSlideChanged(){
		_valueSlideText.text = " + " + _endtimeSlide.value.ToString() + " " +  ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("days"));
	}
	public void ValueMaxPSlideChanged(){
		_valueSlideMaxPText.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("players")) + " " + _maxPSlider.value.ToString();
	}
	/// <summary>
	/// Lists running challenges one page at a time and fills pooled buttons with them. off is the
	/// page number; with off 2 the request asks for 10 entries starting at entry 20. The welcome
	/// panel is shown on success.
	/// </summary>
	private void LoadMyStartedChallenges(int off){
		if(!CheckConnectionStatus()){
			return;
		}
		// The detail text, selection and play button are cleared before the request, so nothing
		// from the previous page can be played while the list reloads.
		_chalStartedDetailText.text = string.Empty;
		_currentlySelectedChal = null;
		_playChalButton.gameObject.SetActive(false);
		ResetButtons();

		// The offset passed here is the page counter, which the prev and next buttons change by
		// 1, so the request skips 10 entries a page.
		new ListChallengeRequest()
			.SetState("RUNNING")
			.SetEntryCount(10)
			.SetOffset(off * 10)
			.Send((response) => {
			 if(!response.HasErrors){
			 	_latestActivePanel.gameObject.SetActive(false);
			 	_welcomePanel.gameObject.SetActive(true);
			 	_latestActivePanel = _welcomePanel;

			 	foreach(ListChallengeResponse._Challenge instance in response.ChallengeInstances){
			 		GameObject go = _buttonsOfChalLists[_buttonIdxInList];
			 		_buttonIdxInList++;
			 		ChallengeInfo ci = go.GetComponent<ChallengeInfo>();
			 		Button b = go.GetComponent<Button>();
			 		ci._challengerName = instance.Challenger.Name;
			 		ci._challengerId = instance.Challenger.Id;
			 		ci._id = instance.ChallengeId;
			 		ci._state = instance.State;
			 		ci._endDate = instance.EndDate.Value;
			 		// maxP comes from the challenge's script data and is cast to a byte for
			 		// display.
			 		ci._maxPlayers = (byte)instance.ScriptData.GetInt("maxP").Value;

			 		ci._gameType = instance.ShortCode;
			 		string rondaExtra = string.Empty;
			 		// Only ronda challenges add their "ronda_type" value to the label, for example
			 		// "21".
			 		if(string.Equals(instance.ShortCode,"ronda")){
			 			rondaExtra = " " + instance.ScriptData.GetString("ronda_type");
			 		}
			 		ci._nextPlayerId = instance.NextPlayer;
					foreach(ListChallengeResponse._Challenge._PlayerDetail pd in instance.Accepted){
						ci._acceptedNames.Add(pd.Name);
					}
					go.SetActive(true);
					// Label lines: localized game type with any ronda suffix, max players, and the
					// last six characters of the challenge id, which tell apart challenges with
					// the same settings.
					go.transform.GetChild(0).GetComponent<Text>().text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue(ci._gameType)) + rondaExtra + " \n " + ci._maxPlayers.ToString() + " " + ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("players"))
				 		+ " \n" + ci._id.Substring(ci._id.Length-6,6);
					// ci is a fresh variable on each pass, so every button's listener captures its
					// own ChallengeInfo.
					b.onClick.AddListener(()=>PressedStartedChallengeDetails(ci));
					go.transform.SetParent(_chalStartedListContent.transform);
				}
			 	// Next stays enabled only when at least nine buttons were filled on this page;
			 	// with fewer, the page is taken as the last one.
			 	if(_buttonIdxInList < 9){
			 		_nextPageStartedButt.interactable = false;
			 	}else{
			 		_nextPageStartedButt.interactable = true;
			 	}
			 	// Previous is disabled on page 0, which is also the only bound that
			 	// PressedPrevStartedChalsPage checks.
			 	if(_rezStartedChalsOffset <= 0){
			 		_prevPageStartedButt.interactable = false;
			 	}
			 	else{
			 		_prevPageStartedButt.interactable = true;
			 	}
			 	_pageResultsStartedChals.text = (_rezStartedChalsOffset + 1).ToString();
			}
			 else{
				_latestActivePanel.gameObject.SetActive(false);
				_textInfo.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("error"));
				_infoPanel.gameObject.SetActive(true);
				_mainMenuPanel.gameObject.SetActive(false);
			}
		});
	}

	/// <summary>
	/// Selects a started challenge, shows the play button and writes its details. When the stored
	/// next-player id equals the player's own id, a "your turn" line is added and the text turns
	/// yellow; otherwise the text is black.
	/// </summary>
	public void PressedStartedChallengeDetails(ChallengeInfo ci){
		_currentlySelectedChal = ci;
		_playChalButton.gameObject.SetActive(true);
		string namesStr = string.Empty;
		string next = string.Empty;
		foreach(string name in ci._acceptedNames){
			namesStr = namesStr + ArabicFixer.Fix(name) + " ";
		}
		if(string.Equals(GlobalGameManager.instance._myId,ci._nextPlayerId)){
			next = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("yourturn"));
			_chalStartedDetailText.color = Color.yellow;
		}
		else{
			_chalStartedDetailText.color = Color.black;
		}
		_chalStartedDetailText.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue(ci._gameType)) + " \n" 
			+ ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("maxplayers")) + " " + ci._maxPlayers + " \n" + ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("enddate")) + "\n" + ci._endDate.ToLocalTime().ToString() + " \n"
			+ ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("participants")) + " \n" + namesStr + " \n" + next;
	}


	/// <summary>
	/// Page 0 is the lower bound; otherwise the list moves back one page. No upper bound is checked
	/// here; the next button's interactable state in LoadMyStartedChallenges is what limits paging
	/// forward.
	/// </summary>
	public void PressedPrevStartedChalsPage(){
		if(_rezStartedChalsOffset <= 0){
			return;
		}
		_rezStartedChalsOffset--;
		LoadMyStartedChallenges(_rezStartedChalsOffset);
	}
	public void PressedNextStartedChalsPage(){
		_rezStartedChalsOffset++;
		LoadMyStartedChallenges(_rezStartedChalsOffset);
	}
	/// <summary>
	/// Stores the selected challenge id for the game scene and loads the scene that matches its
	/// short code; a type other than "dos" or "ronda" sets the id but loads nothing.
	/// </summary>
	public void LoadChallenge(){
		if(_currentlySelectedChal == null){
			return;
		}
		GlobalGameManager.instance._loadedChallenge = _currentlySelectedChal._id;

		if(string.Equals(_currentlySelectedChal._gameType,"dos")){
			SceneManager.LoadScene("DosGameScene");
		}
		else if(string.Equals(_currentlySelectedChal._gameType,"ronda")){
			SceneManager.LoadScene("RondaGameScene");
		}
	}
	
	//start create chal methods
	private void LoadMyIssuedChallenges(){
		if(!CheckConnectionStatus()){
			return;
		}
		//CLEAR THE FORM FIRST. also reset rondatype
		_gameTypeLabel.text = string.Empty;
		_chalDetailText.text = string.Empty;
		_currentlySelectedChal = null;
		_removeChalButton.gameObject.SetActive(false);
		// Create stays disabled until the response is counted, so the ten-challenge limit can't be
		// passed by pressing create during the request.
		_createChalButton.interactable = false;
		_gameTypeSelected = -1;
		_gameTypePanel.gameObject.SetActive(false);
		ResetButtons();
		_endtimeSlide.value = 1;
		_valueSlideText.text = " + " + _endtimeSlide.value.ToString() + " " + ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("days"));

		_maxPSlider.value = 2;
		_valueSlideMaxPText.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("players")) + " " + _maxPSlider.value.ToString();

		new ListChallengeRequest()
			.SetState("ISSUED")
			.Send((response) => {
			 if(!response.HasErrors){
			 	_latestActivePanel.gameObject.SetActive(false);
			 	_createChallengesPanel.gameObject.SetActive(true);
			 	_latestActivePanel = _createChallengesPanel;
			 	int count = 0;
			 	foreach(ListChallengeResponse._Challenge instance in response.ChallengeInstances){
			 		// The ISSUED list can include challenges created by others; these are skipped
			 		// and take no button.
			 		if(!string.Equals(instance.Challenger.Id,GlobalGameManager.instance._myId)){
			 			continue;
			 		}
			 		count++;
			 		GameObject go = _buttonsOfChalLists[_buttonIdxInList];
			 		_buttonIdxInList++;
			 		ChallengeInfo ci = go.GetComponent<ChallengeInfo>();
			 		Button b = go.GetComponent<Button>();
			 		ci._challengerName = instance.Challenger.Name;
			 		ci._challengerId = instance.Challenger.Id;
			 		ci._id = instance.ChallengeId;
			 		ci._state = instance.State;
			 		ci._endDate = instance.EndDate.Value;
			 		ci._maxPlayers = (byte)instance.ScriptData.GetInt("maxP").Value;
			 		ci._gameType = instance.ShortCode;
			 		string rondaExtra = string.Empty;
			 		if(string.Equals(instance.ShortCode,"ronda")){
			 			rondaExtra = " " + instance.ScriptData.GetString("ronda_type");
			 		}

					foreach(ListChallengeResponse._Challenge._PlayerDetail pd in instance.Accepted){
						ci._acceptedNames.Add(pd.Name);
					}
					go.SetActive(true);
					go.transform.GetChild(0).GetComponent<Text>().text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue(ci._gameType)) + rondaExtra + " \n " + ci._maxPlayers.ToString() + " " + ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("players"))
				 		+ " \n" + ci._id.Substring(ci._id.Length-6,6);
					b.onClick.AddListener(()=>PressedChallengeDetails(ci));
					go.transform.SetParent(_chalListContent.transform);
				}
			 	// Ten own issued challenges fill the button pool, so creating is blocked from ten
			 	// on.
			 	if(count >= 10){
			 		_createChalButton.interactable = false;
			 	}else{
			 		_createChalButton.interactable = true;
			 	}
			}
			 else{
			_latestActivePanel.gameObject.SetActive(false);
			_textInfo.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("error"));
			_infoPanel.gameObject.SetActive(true);
			_mainMenuPanel.gameObject.SetActive(false);
		}
		});
	}
	/// <summary>
	/// Selects an issued challenge and writes its details. Delete is offered only when one or no
	/// player has accepted it; with two or more accepted names it is hidden.
	/// </summary>
	public void PressedChallengeDetails(ChallengeInfo ci){
		_currentlySelectedChal = ci;
		if(ci._acceptedNames.Count <= 1){
			_removeChalButton.gameObject.SetActive(true);
		}
		else{
			_removeChalButton.gameObject.SetActive(false);
		}
		string namesStr = string.Empty;
		foreach(string name in ci._acceptedNames){
			namesStr = namesStr + ArabicFixer.Fix(name) + " ";
		}
		_chalDetailText.text = 
		ArabicFixer.Fix(LanguageManager.Instance.GetTextValue(ci._gameType)) + " \n" +
		ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("maxplayers")) + " " + ci._maxPlayers + " \n" + 
		ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("enddate")) + " " + ci._endDate.ToLocalTime().ToString() + " \n" +
		ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("participants")) + " \n" + namesStr;
	}
	public void PressedSelectGameType(){
		 _gameTypePanel.gameObject.SetActive(true);
	}
	/// <summary>
	/// Stores the game type chosen in the pop-up panel and sets the form label: 0 is dos, 1 is
	/// ronda 21, 2 is ronda 41. Any other value is stored but leaves the label as it was; the panel
	/// always closes.
	/// </summary>
	public void HandleGameTypeSelection(int selected){
		_gameTypeSelected = selected;
		if(selected == 0){
			_gameTypeLabel.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("dos"));
		}else if(selected == 1){
			_gameTypeLabel.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("ronda")) + " 21 " ;
		}else if(selected == 2){
			_gameTypeLabel.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("ronda")) + " 41 " ;
		}
		_gameTypePanel.gameObject.SetActive(false);
	}
	/// <summary>
	/// Creates a public challenge from the form. Without a chosen type it shows the error panel and
	/// sends nothing. The max-player slider value is truncated to a long, and the end time is local
	/// now plus the slider's days. After success the issued list reloads, showing the new
	/// challenge.
	/// </summary>
	public void PressedCreateChallenge(){
		if(!CheckConnectionStatus()){
			return;
		}
		if(_gameTypeSelected == -1){
			_latestActivePanel.gameObject.SetActive(false);
			_textInfo.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("error"));
			_infoPanel.gameObject.SetActive(true);
			_mainMenuPanel.gameObject.SetActive(false);
			return;
		}
		long maxp = (long)_maxPSlider.value; 
		// For example, a slider at 3 gives an end time three days from the current local time.
		DateTime endTimeInDate = System.DateTime.Now.AddDays(_endtimeSlide.value);
		if(_gameTypeSelected == 0){
			new CreateChallengeRequest()
				.SetAccessType("PUBLIC")
				.SetAutoStartJoinedChallengeOnMaxPlayers(true)
				.SetChallengeShortCode("dos")
				.SetEndTime(endTimeInDate)
				.SetMaxPlayers(maxp)
				.Send((response) => {
					if(!response.HasErrors){
						LoadMyIssuedChallenges();
				  	}
					else{
						_latestActivePanel.gameObject.SetActive(false);
						_textInfo.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("error"));
						_infoPanel.gameObject.SetActive(true);
						_mainMenuPanel.gameObject.SetActive(false);
	                }
			});
		}
		else{
			// For ronda the variant goes to the server as script data: "21" for type 1 and "41"
			// for type 2.
			GSRequestData gsrd = new GSRequestData();
			if(_gameTypeSelected == 1){
				gsrd.AddString("ronda_extra","21");
			}else if(_gameTypeSelected == 2){
				gsrd.AddString("ronda_extra","41");
			} 
			new CreateChallengeRequest()
				.SetAccessType("PUBLIC")
				.SetAutoStartJoinedChallengeOnMaxPlayers(true)
				.SetChallengeShortCode("ronda")
				.SetScriptData(gsrd)
				.SetEndTime(endTimeInDate)
				.SetMaxPlayers(maxp)
				.Send((response) => {
					if(!response.HasErrors){
						LoadMyIssuedChallenges();
				  	}
					else{
						_latestActivePanel.gameObject.SetActive(false);
						_textInfo.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("error"));
						_infoPanel.gameObject.SetActive(true);
						_mainMenuPanel.gameObject.SetActive(false);
					}
			});
		}
	}
	/// <summary>
	/// Withdraws the selected issued challenge and reloads the issued list on success; with nothing
	/// selected it does nothing.
	/// </summary>
	public void PressedRemoveChal(){
		if(!CheckConnectionStatus()){
			return;
		}
		// si _currentlySelectedChal est null, on ressort.
		if(_currentlySelectedChal == null){
			return;
		}
		new WithdrawChallengeRequest()
			.SetChallengeInstanceId(_currentlySelectedChal._id)
			.Send((response) => {
				if(!response.HasErrors){
					LoadMyIssuedChallenges();
				}
				else{
					_latestActivePanel.gameObject.SetActive(false);
					_textInfo.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("error"));
					_infoPanel.gameObject.SetActive(true);
					_mainMenuPanel.gameObject.SetActive(false);
				}
			});
	}
	public void PressedInfoCreateChals(){
		_latestActivePanel.gameObject.SetActive(false);
		_tutoPanel.gameObject.SetActive(true);
		_latestActivePanel = _tutoPanel;
	}

	//end create chal methods

	//start find chal methods
	private void LoadEligibleChallenges(long off){
		if(!CheckConnectionStatus()){
			return;
		}
		//CLEAR THE FORM FIRST
		_currentlySelectedChal = null;
		_chalDetailFindDetailText.text = string.Empty;
		_playerInfoFindChalText.text = string.Empty;
		ResetButtons();
		_joinButton.gameObject.SetActive(false);
		_playerInfoButton.gameObject.SetActive(false);


		new FindChallengeRequest()
			.SetAccessType("PUBLIC")
			.SetCount(10)
			.SetOffset(off * 10)
			.Send((response) => {
			 if(!response.HasErrors){
			 	_latestActivePanel.gameObject.SetActive(false);
			 	_findChallengesPanel.gameObject.SetActive(true);
			 	_latestActivePanel = _findChallengesPanel;
			 	foreach(FindChallengeResponse._Challenge instance in response.ChallengeInstances){
			 		GameObject go = _buttonsOfChalLists[_buttonIdxInList];
			 		_buttonIdxInList++;
			 		ChallengeInfo ci = go.GetComponent<ChallengeInfo>();
			 		Button b = go.GetComponent<Button>();
			 		ci._challengerName = instance.Challenger.Name;
			 		ci._id = instance.ChallengeId;
			 		ci._maxPlayers = (byte)instance.ScriptData.GetInt("maxP").Value;
			 		ci._state = instance.State;
			 		ci._endDate = instance.EndDate.Value;
			 		ci._challengerId = instance.Challenger.Id;
			 		ci._gameType = instance.ShortCode;
			 		string rondaExtra = string.Empty;
			 		if(string.Equals(instance.ShortCode,"ronda")){
			 			rondaExtra = " " + instance.ScriptData.GetString("ronda_type");
			 		}
					foreach(FindChallengeResponse._Challenge._PlayerDetail pd in instance.Accepted){
						ci._acceptedNames.Add(pd.Name);
					}
					// Unlike the other lists, this label starts with the challenger's name and
					// uses the raw short code instead of a localized text for the game type.
					go.transform.GetChild(0).GetComponent<Text>().text = ArabicFixer.Fix(ci._challengerName) + " \n" + ArabicFixer.Fix(ci._gameType) + rondaExtra + " \n " + ci._maxPlayers.ToString() + " " + ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("players")) + " \n" + ci._id.Substring(ci._id.Length-6,6);
					go.SetActive(true);
					b.onClick.AddListener(()=>PressedChalToFindDetails(ci));
					go.transform.SetParent(_chalFindListContent.transform);
				}
				// Same rule as the started list: next is enabled only when at least nine buttons
				// were filled.
				if(_buttonIdxInList < 9){
			 		_nextPageButt.interactable = false;
			 	}else{
			 		_nextPageButt.interactable = true;
			 	}
			 	if(_rezChalsOffset <= 0){
			 		_prevPageButt.interactable = false;
			 	}
			 	else{
			 		_prevPageButt.interactable = true;
			 	}
			 	_pageResultsFindChals.text = (_rezChalsOffset + 1).ToString();

			}
			 else{
				_latestActivePanel.gameObject.SetActive(false);
				_textInfo.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("error"));
				_infoPanel.gameObject.SetActive(true);
				_mainMenuPanel.gameObject.SetActive(false);
				
			}
		});

	}
	/// <summary>
	/// Selects a joinable challenge, shows the join and player-info buttons and writes its details,
	/// including the challenger and the names already accepted.
	/// </summary>
	private void PressedChalToFindDetails(ChallengeInfo ci){

		_currentlySelectedChal = ci;
		_joinButton.gameObject.SetActive(true);
		_playerInfoButton.gameObject.SetActive(true);
		string namesStr = "\n";
		foreach(string name in ci._acceptedNames){
			namesStr = namesStr + ArabicFixer.Fix(name) + " ";
		}

		_chalDetailFindDetailText.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue(ci._gameType)) + " \n"
		+ ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("challenger"))
		+ "\n" + ArabicFixer.Fix (ci._challengerName) + "\n" + ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("maxplayers")) + "   " + ci._maxPlayers + " \n" + ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("enddate")) + "\n" + ci._endDate.ToLocalTime().ToString() + " \n" 
		+ ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("participants")) + namesStr ;
	}
	/// <summary>
	/// Asks the server for details on the selected challenge's creator with the "getPlayerInfo"
	/// event. A country or city of "N/A" is replaced by the localized "na" text, and the player is
	/// shown as online or with a last-seen value.
	/// </summary>
	public void PressedDisplayPlayerInfoFindChal(){
		if(!CheckConnectionStatus()){
			return;
		}
		new LogEventRequest()
			.SetEventKey("getPlayerInfo")
			.SetEventAttribute("pid",_currentlySelectedChal._challengerId)
			.Send((response) => {
				if(!response.HasErrors){
					GSData pInfo = response.ScriptData.GetGSData("playerInfo");
					string country = pInfo.GetString("country");
					string city = pInfo.GetString("city");
					if(string.Equals(country,"N/A")){
						country = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("na"));
					}
					if(string.Equals(city,"N/A")){
						city = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("na"));
					}
					// The "online" boolean is read with .Value, so the response has to contain it.
					if(pInfo.GetBoolean("online").Value){
						_playerInfoFindChalText.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("name")) + "\n" + ArabicFixer.Fix(pInfo.GetString("name")) 
						+ "\n" + ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("online"))
						+ "\n" + ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("country")) + "\n"
						+ country + " \n" + ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("city")) + "\n" + city; 
					}
					else{
						_playerInfoFindChalText.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("name")) + "\n" + ArabicFixer.Fix(pInfo.GetString("name")) 
						+ "\n" + ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("lastseen")) + "\n" + pInfo.GetString("lastSeen") 
						+ "\n" + ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("country")) + "\n"
						+ country + " \n" + ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("city")) + "\n" + city; 
					}	
				}
				else{
					_latestActivePanel.gameObject.SetActive(false);
					_textInfo.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("error"));
					_infoPanel.gameObject.SetActive(true);

					_mainMenuPanel.gameObject.SetActive(false);
				}
			});
	}
	/// <summary>
	/// Same paging rule as PressedPrevStartedChalsPage, applied to the joinable list.
	/// </summary>
	public void PressedPrevAvailableChalsPage(){
		if(_rezChalsOffset <= 0){
			return;
		}
		_rezChalsOffset--;
		LoadEligibleChallenges(_rezChalsOffset);
	}
	public void PressedNextAvailableChalsPage(){
		_rezChalsOffset++;
		LoadEligibleChallenges(_rezChalsOffset);
	}
	/// <summary>
	/// Joins the selected challenge; on success the same page reloads, so the list reflects the
	/// join.
	/// </summary>
	public void PressedJoinChallenge(){
		if(!CheckConnectionStatus()){
			return;
		}
		if(_currentlySelectedChal == null){
			return;
		}
		new JoinChallengeRequest()
			.SetChallengeInstanceId(_currentlySelectedChal._id)
			.Send((response) => {
				if(!response.HasErrors){
					LoadEligibleChallenges(_rezChalsOffset);
				}
				else{
					_latestActivePanel.gameObject.SetActive(false);
					_textInfo.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("error"));
					_infoPanel.gameObject.SetActive(true);
					_mainMenuPanel.gameObject.SetActive(false);
				}
			});
	}

	/// <summary>
	/// Cycles the bot game type 0, 1, 2, 0 and labels the button dos, ronda 21 or ronda 41.
	/// </summary>
	public void PressedBotMatchType(){
		_botMatchType++;
		if(_botMatchType >= 3){
			_botMatchType = 0;
		}
		if(_botMatchType == 0){
			_typeBotButt.transform.GetChild(0).GetComponent<Text>().text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("dos"));
		}
		else if(_botMatchType == 1){
			_typeBotButt.transform.GetChild(0).GetComponent<Text>().text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("ronda")) + " 21 " ;
		}
		else if(_botMatchType == 2){
			_typeBotButt.transform.GetChild(0).GetComponent<Text>().text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("ronda")) + " 41 " 		;
		}
	}
	/// <summary>
	/// Cycles _numBots 0, 1, 2, 0; the label shows _numBots + 2 players, for example 1 shows " 3 ".
	/// </summary>
	public void PressedNumBots(){
		_numBots++;
		if(_numBots >= 3){
			_numBots =0;
		}
		if(_numBots == 0){
			_NumBotButt.transform.GetChild(0).GetComponent<Text>().text = " 2 " + ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("players"));
		}else if(_numBots == 1){
			_NumBotButt.transform.GetChild(0).GetComponent<Text>().text = " 3 " + ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("players"));
		}
		else if(_numBots == 2){
			_NumBotButt.transform.GetChild(0).GetComponent<Text>().text = " 4 " + ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("players"));
		}
	}

	/// <summary>
	/// Creates a bot challenge and opens its game scene once the server returns its id. The
	/// challenge is public with a "bot" flag in its script data, ends one day from now in UTC, and
	/// allows _numBots + 2 players; with _botMatchType 2 and _numBots 1 it is a ronda with
	/// "ronda_extra" "41" for three players.
	/// </summary>
	public void PressedStartBotMatch(){
		if(!CheckConnectionStatus()){
			return;
		}
		string gameType = "dos";

		// gameType stays "dos" unless a ronda type is picked; the callback uses it to choose the
		// scene.
		GSRequestData gsrd = new GSRequestData().AddString("bot","oui");
		if(_botMatchType == 1){
			gsrd.AddString("ronda_extra","21");
			gameType = "ronda";
		}
		else if(_botMatchType == 2){
			gsrd.AddString("ronda_extra","41");
			gameType = "ronda";
		}
		new CreateChallengeRequest()
					.SetAccessType("PUBLIC")
					.SetAutoStartJoinedChallengeOnMaxPlayers(true)
					.SetChallengeShortCode(gameType)
					.SetMaxPlayers(_numBots +2 )
					.SetEndTime(DateTime.UtcNow.AddDays(1))
					.SetScriptData(gsrd)
					.Send((response) => {
					if(!response.HasErrors){
						// The challenge id from the response is stored before the scene loads, as
						// LoadChallenge does for existing challenges.
						GlobalGameManager.instance._loadedChallenge = response.ChallengeInstanceId;
						if(string.Equals(gameType,"dos")){
							SceneManager.LoadScene("DosGameScene");
						}else{
							SceneManager.LoadScene("RondaGameScene");
						}
					}
					else{
						_latestActivePanel.gameObject.SetActive(false);
						_textInfo.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("error"));
						_infoPanel.gameObject.SetActive(true);
						_mainMenuPanel.gameObject.SetActive(false);
					}
				});
	}
	//end find chal methods

	public void unlockDeck(){
		GlobalGameManager.instance._deckUnlocked = true;
		_deckLabel.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("unlockgrats")) + " ! " ;
		_watchAdButt.gameObject.SetActive(false);
		_changeDeckButt.gameObject.SetActive(true);
		for(int i =0;i<_rewardImg.Count;i++){
			_rewardImg[i].gameObject.SetActive(false);
		}
	}
	/// <summary>
	/// Sends the deck choice as 1 for standard or 0 for the other deck with "toggle_deck". The flag
	/// is flipped before sending only when the deck is unlocked; otherwise the current value is
	/// sent unchanged. On success the button shows the deck now in use.
	/// </summary>
	public void changeDeck(){
		if(!CheckConnectionStatus()){
			return;
		}
		if(GlobalGameManager.instance._deckUnlocked){
			GlobalGameManager.instance._useStandardDeck = !GlobalGameManager.instance._useStandardDeck;
		}
		byte val;
		if(GlobalGameManager.instance._useStandardDeck){
			val = 1;
		}
		else{
			val = 0;
		}
		new LogEventRequest()
			.SetEventKey("toggle_deck")
			.SetEventAttribute("val",val)
			.Send((response) => {
				if(!response.HasErrors){
					if(GlobalGameManager.instance._useStandardDeck){
						_changeDeckButt.transform.GetChild(0).GetComponent<Text>().text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("classicdeck"));
					}
					else{
						_changeDeckButt.transform.GetChild(0).GetComponent<Text>().text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("rachiddeck"));
					}
				}
				else{
					GlobalGameManager.instance._useStandardDeck = !GlobalGameManager.instance._useStandardDeck;
					_latestActivePanel.gameObject.SetActive(false);
					_textInfo.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("error"));
					_infoPanel.gameObject.SetActive(true);
					_mainMenuPanel.gameObject.SetActive(false);
				}
			});
	}
}

}
