/*
 * Runs the client side of one online Dos match over GameSparks: Start loads the challenge whose id
 * GlobalGameManager holds, then builds the hand, top card, play color and player slots from the
 * reply. After that, turn, win, lose, draw and script messages carrying the same challenge id
 * update the same fields and UI. The local player's moves go out as LogEventRequests, and each
 * reply either changes the hand and counters or swaps the game panel for the error panel. _myTurn
 * gates these moves and is cleared before each request is sent, while _aceFactor and _dosFactor
 * decide which request a deck tap becomes. An interstitial ad is loaded in Awake and shown, if
 * ready, when PressedCloseGame leaves for the main scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GameSparks.Core;
using GameSparks.Api.Responses;
using GameSparks.Api.Messages;
using ArabicSupport;
using SmartLocalization;
using UnityEngine.SceneManagement;
using GoogleMobileAds.Api;

namespace Obretia {
    public class DosGameManager : MonoBehaviour {
        /// <summary>
        /// Card objects parented under _handViewContent. Their count is what the local player's
        /// slot 0 shows as a score.
        /// </summary>
        public List<GameObject> _cardsInHand = new List<GameObject>();
        /// <summary>
        /// Set by the first manager to wake. Later copies destroy themselves in Awake.
        /// </summary>
        public static DosGameManager instance = null;
        public UnityEngine.U2D.SpriteAtlas _cardsAtlas;
        public RectTransform _gamePanel, _infoPanel, _colorSelectPanel;
        public Text _textInfoPanel;
        public RectTransform _endGamePanel;
        public Text _endGameText;
        public GameObject _dosCardPrefab;
        public RectTransform _handViewContent;
        public Image _topCardImg,_playColorImg;
        public Text _deckCountText;

        /// <summary>
        /// Set from server replies. When _aceFactor is above zero, a turn becomes an ace_combo
        /// request; otherwise, when _dosFactor is above zero, it becomes a dos_combo request. Ace
        /// is always checked first.
        /// </summary>
        public int _dosFactor, _aceFactor;
        public string _playColor, _topCardL, _topCardN;
        public Text _textInfoInGame;
        /// <summary>
        /// Gate for GrabCardFromDeck and ProcessAceDosNotInHand. It is set true only when the
        /// server names the local id as the next player.
        /// </summary>
        public bool _myTurn;

        /// <summary>
        /// Card sent by handle7Card. It must be set before that call; otherwise handle7Card shows
        /// the error panel.
        /// </summary>
        public GameObject _card7played;

        /// <summary>
        /// Slot 0 of each of these three lists is the local player. Slots 1 and up follow the order
        /// of _playersIds.
        /// </summary>
        public List<Text> _playersNames = new List<Text>();
        public List<Text> _playersScores = new List<Text>();
        public List<Image> _playersOnlineImgs = new List<Image>();
        /// <summary>
        /// Player ids in UI slot order, filled once in Start's reply. TurnTakenHandler uses index i
        /// of this list to address slot i of the lists above.
        /// </summary>
        private List<string> _playersIds = new List<string>();

        public Text _specialMoveText;

        /// <summary>
        /// Once true, TurnTakenHandler drops every later message, so a late turn update cannot
        /// redraw a finished match.
        /// </summary>
        private bool _matchEnded;

        private InterstitialAd _adInterstitial;

        /// <summary>
        /// Returns false when GameSparks is unavailable and, in that case, replaces the game panel
        /// with the error panel. Callers return at once on false, before changing any state.
        /// </summary>
        public bool CheckConnectionStatus() {
            if (!GameSparks.Core.GS.Available) {
                _gamePanel.gameObject.SetActive(false);
                _textInfoPanel.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("error"));
                _infoPanel.gameObject.SetActive(true);
            }
            return GameSparks.Core.GS.Available;
        }
        public void PressedCloseGame() {
            ShowAd();
            GlobalGameManager.instance._backFromGame = true;
            GlobalGameManager.instance._loadedChallenge = string.Empty;
            // Match-end handlers set timeScale to 0, so it must be restored before the main scene
            // runs.
            Time.timeScale = 1; //in case this stuff was a bit paused
            StopAllCoroutines();
            SceneManager.LoadScene("MainScene");
        }

        /// <summary>
        /// Returns from the info panel to the game panel without reloading anything.
        /// </summary>
        public void PressedBack()
        {
            _infoPanel.gameObject.SetActive(false);
            _gamePanel.gameObject.SetActive(true);
        }

        private void Awake() {
            // The first manager registers itself. A duplicate skips all setup, so its
            // _adInterstitial stays null and its OnDestroy skips the ad cleanup.
            if(instance == null) {
                instance = this;

                string appId = "ca-app-pub-XXXXXXXXXXXXXXXX/XXXXXXXXXX";

                this._adInterstitial = new InterstitialAd(appId);
                // Called when an ad request failed to load.
                this._adInterstitial.OnAdFailedToLoad += HandleOnAdFailedToLoad;
                // Called when an ad is loaded and ready to be displayed.
                this._adInterstitial.OnAdLoaded += HandleOnAdLoaded;

                // Create an empty ad request.
                AdRequest request = new AdRequest.Builder().Build();
                // Load the interstitial with the request.
                this._adInterstitial.LoadAd(request);

                // _decks[0] holds the standard deck and _decks[1] the other. All sprite lookups
                // below and later use the atlas chosen here.
                if(GlobalGameManager.instance._useStandardDeck) {
                    _cardsAtlas = GlobalGameManager.instance._decks[0];
                } else {
                    _cardsAtlas = GlobalGameManager.instance._decks[1];
                }

                // Child order 0 to 3 matches the col values 0 to 3 that handle7Card turns into
                // color names, so the button at each index sends the color it shows.
                _colorSelectPanel.GetChild(0).GetComponent<Image>().sprite = _cardsAtlas.GetSprite("copas");
                _colorSelectPanel.GetChild(1).GetComponent<Image>().sprite = _cardsAtlas.GetSprite("zrawet");
                _colorSelectPanel.GetChild(2).GetComponent<Image>().sprite = _cardsAtlas.GetSprite("siofa");
                _colorSelectPanel.GetChild(3).GetComponent<Image>().sprite = _cardsAtlas.GetSprite("dheb");
            } else {
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Each failure starts another load at once with a fresh request. No delay or attempt count
        /// is kept.
        /// </summary>
        public void HandleOnAdFailedToLoad(object sender, AdFailedToLoadEventArgs args) {
            AdRequest request = new AdRequest.Builder().Build();
            if(_adInterstitial != null) this._adInterstitial.LoadAd(request);
            Debug.Log("failed load ad inter");

        }


        public void HandleOnAdLoaded(object sender, System.EventArgs args) {
            Debug.Log("OnAdLoaded event received.inter");
        }

        /// <summary>
        /// If no ad has loaded yet, nothing is shown and closing goes on.
        /// </summary>
        private void ShowAd() {
            if(_adInterstitial.IsLoaded()) {
                this._adInterstitial.Show();
            }
        }

        /// <summary>
        /// The GameSparks listeners are static events, so without these removals they would keep
        /// calling into this destroyed object after the scene changes.
        /// </summary>
        void OnDestroy() {
            ChallengeTurnTakenMessage.Listener -= TurnTakenHandler;
            ChallengeWonMessage.Listener -= WinHandler;
            ChallengeLostMessage.Listener -= LoseHandler;
            ChallengeDrawnMessage.Listener -= DrawHandler;
            ScriptMessage.Listener -= GetMessages;
            if(_adInterstitial != null) {
                _adInterstitial.OnAdFailedToLoad -= HandleOnAdFailedToLoad;
                _adInterstitial.OnAdLoaded -= HandleOnAdLoaded;
                _adInterstitial.Destroy();
            }
        }
        /// <summary>
        /// Handles three ExtCodes: "aces" and "doss" show who made the combo for five seconds, and
        /// "nomorecards" ends the match as a draw. Each branch first drops messages whose data
        /// chal_id differs from the loaded challenge, and this check runs before HasErrors is read.
        /// </summary>
        private void GetMessages(ScriptMessage msg) {
            if(string.Equals(msg.ExtCode, "aces")) {
                if(!string.Equals(msg.BaseData.GetGSData("data").GetString(
                                    "chal_id"), GlobalGameManager.instance._loadedChallenge))
                    return;
                if(!msg.HasErrors) {
                    string who = ArabicFixer.Fix(msg.BaseData.GetGSData("data").GetString("who"));
                    _specialMoveText.text = who + " : " + ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("acecombo"));
                    // The text is cleared five scaled seconds after the latest message, so a
                    // newer one restarts the clear.
                    StopCoroutine("TurnOffSpecialText");
                    StartCoroutine("TurnOffSpecialText");
                }
            } else if(string.Equals(msg.ExtCode, "doss")) {
                if(!string.Equals(msg.BaseData.GetGSData("data").GetString(
                                    "chal_id"), GlobalGameManager.instance._loadedChallenge))
                    return;
                if(!msg.HasErrors) {
                    string who = ArabicFixer.Fix(msg.BaseData.GetGSData("data").GetString("who"));
                    // A "doss" message must carry an integer count; .Value on a missing count
                    // would throw.
                    int count = msg.BaseData.GetGSData("data").GetInt("count").Value;
                    _specialMoveText.text = who + " : " + ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("doscombo")) + " : " + count;
                    StopCoroutine("TurnOffSpecialText");
                    StartCoroutine("TurnOffSpecialText");
                }
            } else if(string.Equals(msg.ExtCode, "nomorecards")) {
                if(!string.Equals(msg.BaseData.GetGSData("data").GetString(
                                    "chal_id"), GlobalGameManager.instance._loadedChallenge))
                    return;
                if(!msg.HasErrors) {
                    // Same end-of-match steps as WinHandler, LoseHandler and DrawHandler. Setting
                    // timeScale to 0 also freezes a pending TurnOffSpecialText wait.
                    _matchEnded = true;
                    Time.timeScale = 0;
                    _gamePanel.gameObject.SetActive(false);
                    _endGamePanel.gameObject.SetActive(true);
                    _endGameText.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("draw"));
                }
            }
        }

        /// <summary>
        /// WaitForSeconds counts scaled time, so after a match end sets timeScale to 0 the last
        /// special text stays on screen.
        /// </summary>
        IEnumerator TurnOffSpecialText() {
            yield return new WaitForSeconds(5);
            _specialMoveText.text = string.Empty;
            // Each message stops the pending clear before starting its own, so only one is
            // pending at a time.
            StopCoroutine("TurnOffSpecialText");
        }
        // Use this for initialization
        void Start() {
            // Listeners are attached before the connection check, so they exist even when Start
            // returns early. OnDestroy removes them in every case.
            ChallengeTurnTakenMessage.Listener += TurnTakenHandler;
            ChallengeWonMessage.Listener += WinHandler;
            ChallengeLostMessage.Listener += LoseHandler;
            ChallengeDrawnMessage.Listener += DrawHandler;
            ScriptMessage.Listener += GetMessages;

            if(!CheckConnectionStatus()) return;

            // Without a challenge id there is nothing to load, so the error panel is shown
            // instead.
            if(string.IsNullOrEmpty(GlobalGameManager.instance._loadedChallenge)) {
                _gamePanel.gameObject.SetActive(false);
                _textInfoPanel.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("error"));
                _infoPanel.gameObject.SetActive(true);
                return;
            }

            // The reply carries the hand, the play color, the top card, both factors, the deck
            // count, the players and the next player. Everything below runs only when the reply
            // arrives, and until then _myTurn stays false.
            new GameSparks.Api.Requests.LogEventRequest().SetEventKey("load_dos_challenge").SetEventAttribute(
                            "chal_id", GlobalGameManager.instance._loadedChallenge
                            ).Send((response) => {
                                if(response.HasErrors) {
                                    _gamePanel.gameObject.SetActive(false);
                                    _textInfoPanel.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("error"));
                                    _infoPanel.gameObject.SetActive(true);
                                } else {
                                    // This reply uses the keys "lwyen" and "nemra", while the pull
                                    // and combo replies use "Lwyen" and "Nemra". A sprite name
                                    // joins the two with an underscore, so _l "copas" with _n "7"
                                    // looks up "copas_7".
                                    foreach(GSData data in response.ScriptData.GetGSDataList("hand")) {
                                        GameObject card = Instantiate(_dosCardPrefab);
                                        Card cardcomp = card.GetComponent<Card>();
                                        cardcomp._l = data.GetString("lwyen");
                                        cardcomp._n = data.GetString("nemra");
                                        string spriteName = cardcomp._l + "_" + cardcomp._n;
                                        card.GetComponent<Image>().sprite = _cardsAtlas.GetSprite(spriteName);
                                        _cardsInHand.Add(card);
                                        card.transform.SetParent(_handViewContent.transform, false);
                                        card.SetActive(true);
                                    }
                                    _playColor = response.ScriptData.GetString("playColor");
                                    _playColorImg.sprite = _cardsAtlas.GetSprite(_playColor);

                                    // The top card here uses keys "l" and "n", unlike the turn
                                    // messages, which use "Lwyen" and "Nemra".
                                    GSData topCardData = response.ScriptData.GetGSData("topCard");
                                    _topCardL = topCardData.GetString("l");
                                    _topCardN = topCardData.GetString("n");
                                    string topspriteName = _topCardL + "_" + _topCardN;
                                    _topCardImg.sprite = _cardsAtlas.GetSprite(topspriteName);

                                    _dosFactor = response.ScriptData.GetInt("dosFactor").Value;
                                    _aceFactor = response.ScriptData.GetInt("aceFactor").Value;

                                    _deckCountText.text = response.ScriptData.GetInt("deckCount").Value.ToString();

                                    // The local player always takes slot 0, and its score is the
                                    // size of the hand just built.
                                    _playersIds.Add(GlobalGameManager.instance._myId);
                                    _playersNames[0].text = GlobalGameManager.instance._myDispName;
                                    _playersScores[0].text = _cardsInHand.Count.ToString();
                                    // Slots from 1 up go to the other players in reply order,
                                    // skipping the local id. For example, playersData [A, me, B]
                                    // gives _playersIds [me, A, B], with A in slot 1 and B in slot
                                    // 2. The UI lists must have at least as many slots as there
                                    // are players.
                                    int ci = 1;
                                    foreach(GSData data in response.ScriptData.GetGSDataList("playersData")) {
                                        if(string.Equals(data.GetString("id"), GlobalGameManager.instance._myId)) {
                                            continue;
                                        }
                                        _playersIds.Add(data.GetString("id"));
                                        _playersNames[ci].text = ArabicFixer.Fix(data.GetString("dispName"));
                                        _playersScores[ci].text = data.GetInt("count").Value.ToString();
                                        if(data.GetBoolean("online").Value) {
                                            _playersOnlineImgs[ci].color = Color.green;
                                        } else {
                                            _playersOnlineImgs[ci].color = Color.red;
                                        }
                                        _playersNames[ci].gameObject.SetActive(true);
                                        _playersScores[ci].gameObject.SetActive(true);
                                        _playersOnlineImgs[ci].gameObject.SetActive(true);
                                        ci++;
                                    }


                                    string nextid = response.ScriptData.GetString("nextPlayerId");
                                    // If the local player moves first, a pending combo the hand
                                    // cannot answer is sent at once.
                                    if(string.Equals(GlobalGameManager.instance._myId, nextid)) {
                                        _textInfoInGame.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("ingameturn"));
                                        _myTurn = true;
                                        ProcessAceDosNotInHand();
                                    } else {
                                        _textInfoInGame.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("ingameotherturn")) + " " + ArabicFixer.Fix(response.ScriptData.GetString("nextPlayerName"));
                                        _myTurn = false;
                                    }


                                }
                            });

            
        }

        /// <summary>
        /// Called whenever a turn reaches the local player. If _aceFactor is above zero and the
        /// hand holds no card with _n "1", it sends ace_combo and adds no cards. Otherwise, if
        /// _dosFactor is above zero and no card has _n "2", it sends dos_combo and adds the
        /// returned newCards to the hand. If the hand can answer, it does nothing and the player
        /// keeps the turn.
        /// </summary>
        public void ProcessAceDosNotInHand() {
            if(!_myTurn) return;
            if(_aceFactor > 0) {
                if(!CheckIfHaveAce()) {
                    if(!CheckConnectionStatus()) return;
                    // The turn ends before the request is sent, so a deck tap while it is in
                    // flight sends no second combo.
                    _myTurn = false;
                    new GameSparks.Api.Requests.LogEventRequest().SetEventAttribute(
                         "chal_id", GlobalGameManager.instance._loadedChallenge
                  ).SetEventKey("ace_combo").Send((response) => {
                      if(response.HasErrors) {
                          _gamePanel.gameObject.SetActive(false);
                          _textInfoPanel.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("error"));
                          _infoPanel.gameObject.SetActive(true);
                      } else {
                          _myTurn = false;
                      }
                  });
                }
            } else {
                if(_dosFactor > 0) {
                    if(!CheckIfHaveDos()) {
                        if(!CheckConnectionStatus()) return;
                        _myTurn = false;
                        new GameSparks.Api.Requests.LogEventRequest().SetEventAttribute(
                           "chal_id", GlobalGameManager.instance._loadedChallenge
                    ).SetEventKey("dos_combo").Send((response) => {
                        if(response.HasErrors) {
                            _gamePanel.gameObject.SetActive(false);
                            _textInfoPanel.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("error"));
                            _infoPanel.gameObject.SetActive(true);
                        } else {
                            // A reply carrying "end" returns before any card is added.
                            if(response.ScriptData.ContainsKey("end")) return;
                            _myTurn = false;

                            List<GSData> newCards = response.ScriptData.GetGSDataList("newCards");
                            foreach(GSData data in newCards) {
                                GameObject card = Instantiate(_dosCardPrefab);
                                Card cardcomp = card.GetComponent<Card>();
                                cardcomp._l = data.GetString("Lwyen");
                                cardcomp._n = data.GetString("Nemra");
                                string spriteName = cardcomp._l + "_" + cardcomp._n;
                                card.GetComponent<Image>().sprite = _cardsAtlas.GetSprite(spriteName);
                                card.transform.SetParent(_handViewContent.transform, false);
                                card.SetActive(true);
                                _cardsInHand.Add(card);
                            }
                        }
                    });
                    }
                }
            }

        }

        /// <summary>
        /// A card counts as an ace when its _n is exactly "1". The first match returns, and an
        /// empty hand gives false.
        /// </summary>
        private bool CheckIfHaveAce() {
            foreach(GameObject card in _cardsInHand) {
                Card cardl = card.GetComponent<Card>();
                if(string.Equals(cardl._n, "1")) {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// A card counts as a dos when its _n is exactly "2".
        /// </summary>
        private bool CheckIfHaveDos() {
            foreach(GameObject card in _cardsInHand) {
                Card cardl = card.GetComponent<Card>();
                if(string.Equals(cardl._n, "2")) {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// A deck tap resolves in this order: ace_combo if _aceFactor is above zero, else dos_combo
        /// if _dosFactor is above zero, else dos_pull_card. The turn is cleared before any request
        /// is sent, so repeat taps only show the not-your-turn text.
        /// </summary>
        public void GrabCardFromDeck() {
            if(!_myTurn) {
                _textInfoInGame.text = string.Empty;
                _textInfoInGame.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("notyourturn"));
                return;
            }
            if(!CheckConnectionStatus()) return;
            _myTurn = false;
            if(_aceFactor > 0) {
                // The ace_combo reply adds no cards to the hand here.
                new GameSparks.Api.Requests.LogEventRequest().SetEventAttribute(
                         "chal_id", GlobalGameManager.instance._loadedChallenge
                  ).SetEventKey("ace_combo").Send((response) => {
                      if(response.HasErrors) {
                          _gamePanel.gameObject.SetActive(false);
                          _textInfoPanel.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("error"));
                          _infoPanel.gameObject.SetActive(true);
                      } else {
                          _myTurn = false;
                      }
                  });

            } else {
                if(_dosFactor > 0) {
                    if(!CheckConnectionStatus()) return;
                    new GameSparks.Api.Requests.LogEventRequest().SetEventAttribute(
                       "chal_id", GlobalGameManager.instance._loadedChallenge
                ).SetEventKey("dos_combo").Send((response) => {
                    if(response.HasErrors) {
                        _gamePanel.gameObject.SetActive(false);
                        _textInfoPanel.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("error"));
                        _infoPanel.gameObject.SetActive(true);
                    } else {
                        if(response.ScriptData.ContainsKey("end")) return;
                        _myTurn = false;

                        // Every card in newCards is added, however many the server sends.
                        List<GSData> newCards = response.ScriptData.GetGSDataList("newCards");
                        foreach(GSData data in newCards) {
                            GameObject card = Instantiate(_dosCardPrefab);
                            Card cardcomp = card.GetComponent<Card>();
                            cardcomp._l = data.GetString("Lwyen");
                            cardcomp._n = data.GetString("Nemra");
                            string spriteName = cardcomp._l + "_" + cardcomp._n;
                            card.GetComponent<Image>().sprite = _cardsAtlas.GetSprite(spriteName);
                            card.transform.SetParent(_handViewContent.transform, false);
                            card.SetActive(true);
                            _cardsInHand.Add(card);
                        }
                    }
                    });

                } else {
                    // A plain pull returns a single card under "card".
                    new GameSparks.Api.Requests.LogEventRequest().SetEventAttribute(
                        "chal_id", GlobalGameManager.instance._loadedChallenge
                ).SetEventKey("dos_pull_card").Send((response) => {
                    if(response.HasErrors) {
                        _gamePanel.gameObject.SetActive(false);
                        _textInfoPanel.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("error"));
                        _infoPanel.gameObject.SetActive(true);
                    } else {
                        if(response.ScriptData.ContainsKey("end")) return;
                        _myTurn = false;
                        GameObject card = Instantiate(_dosCardPrefab);
                        Card cardcomp = card.GetComponent<Card>();
                        cardcomp._l = response.ScriptData.GetGSData("card").GetString("Lwyen");
                        cardcomp._n = response.ScriptData.GetGSData("card").GetString("Nemra");
                        string spriteName = cardcomp._l + "_" + cardcomp._n;
                        card.GetComponent<Image>().sprite = _cardsAtlas.GetSprite(spriteName);
                        card.transform.SetParent(_handViewContent.transform, false);
                        card.SetActive(true);
                        _cardsInHand.Add(card);
                    }
                });

                }


            }

        }

        /// <summary>
        /// Maps col 0 to 3 to the same color names Awake uses for the selection buttons, then sends
        /// _card7played with that color as a play_card request.
        /// </summary>
        public void handle7Card(int col) {
            string asset = string.Empty;
            switch(col) {
                case 0:
                    asset = "copas";
                    break;
                case 1:
                    asset = "zrawet";
                    break;
                case 2:
                    asset = "siofa";
                    break;
                case 3:
                    asset = "dheb";
                    break;
                default:
                    Debug.Log("wut? in color select");
                    break;
            }

            if(!CheckConnectionStatus()) return;
            if(_card7played == null) {
                _gamePanel.gameObject.SetActive(false);
                _textInfoPanel.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("error"));
                _infoPanel.gameObject.SetActive(true);
                return;
            }
            // The color panel is hidden before the request is sent, so a second color cannot be
            // picked while it is in flight.
            _colorSelectPanel.gameObject.SetActive(false);

            string _cardlPlayed = _card7played.GetComponent<Card>()._l;
            string _cardnPlayed = _card7played.GetComponent<Card>()._n;

            new GameSparks.Api.Requests.LogEventRequest().SetEventAttribute(
                       "chal_id", GlobalGameManager.instance._loadedChallenge
                ).SetEventKey("play_card").SetEventAttribute("l", _cardlPlayed
                ).SetEventAttribute("n", _cardnPlayed
                ).SetEventAttribute("chosenColor", asset
                ).Send((response) => {
                    if(response.HasErrors) {
                        // Logs the error entry under challengeInstanceId before the error panel is
                        // shown.
                        Debug.Log(response.Errors.GetString("challengeInstanceId"));
                        _gamePanel.gameObject.SetActive(false);
                        _textInfoPanel.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("error"));
                        _infoPanel.gameObject.SetActive(true);
                    } else {
                        _myTurn = false;
                        // The card is removed from the list before the count is shown, so slot 0
                        // shows the smaller hand. It is destroyed only after removal, so the list
                        // never holds a destroyed object.
                        _cardsInHand.Remove(_card7played);
                        _playersScores[0].text = _cardsInHand.Count.ToString();
                        Destroy(_card7played);
                        _card7played = null;
                        // Every card button in the hand is made interactable again after the play
                        // succeeds.
                        foreach(GameObject card in _cardsInHand) {
                            card.GetComponent<Button>().interactable = true;
                        }
                    }
                });

        }

        /// <summary>
        /// Ignores messages for other challenges and any that arrive after the match has ended. A
        /// reply carrying "end" changes nothing.
        /// </summary>
        private void TurnTakenHandler(ChallengeTurnTakenMessage msg) {
            if(!string.Equals(msg.Challenge.ChallengeId, GlobalGameManager.instance._loadedChallenge))
                return;
            if(_matchEnded) return;
            if(!msg.HasErrors) {
                if(msg.ScriptData.ContainsKey("end")) return;
                _playColor = msg.ScriptData.GetString("playColor");
                _aceFactor = msg.ScriptData.GetInt("aceFactor").Value;
                _dosFactor = msg.ScriptData.GetInt("dosFactor").Value;
                _topCardL = msg.ScriptData.GetGSData("topCard").GetString("Lwyen");
                _topCardN = msg.ScriptData.GetGSData("topCard").GetString("Nemra");
                string spriteName = _topCardL + "_" + _topCardN;
                _topCardImg.sprite = _cardsAtlas.GetSprite(spriteName);
                _playColorImg.sprite = _cardsAtlas.GetSprite(_playColor);
                _deckCountText.text = msg.ScriptData.GetInt("deckCount").Value.ToString();
                // handsCounts is keyed by player id. Each id in _playersIds must be present, since
                // .Value on a missing count would throw.
                GSData handsCount = msg.ScriptData.GetGSData("handsCounts");
                for(int i = 0; i < _playersIds.Count; i++) {
                    _playersScores[i].text = handsCount.GetInt(_playersIds[i]).Value.ToString();
                }
                GSData onlineStatus = msg.ScriptData.GetGSData("onlineStatus");
                Debug.Log(onlineStatus.JSON);
                int x = 0;
                // A status of "y" shows green; any other value, including a missing one, shows
                // red. Here x plays the same slot role as i in the loop above.
                foreach(string id in _playersIds) {
                    string t = onlineStatus.GetString(id);
                    if(string.Equals(t, "y")) {
                        _playersOnlineImgs[x].color = Color.green;
                    } else {
                        _playersOnlineImgs[x].color = Color.red;
                    }
                    x++;
                }
                // The next player comes from the challenge itself. The name shown for another
                // player comes from "nextPName", not from the "nextPlayerName" that Start reads.
                string nextid = msg.Challenge.NextPlayer;
                if(string.Equals(nextid, GlobalGameManager.instance._myId)) {
                    _myTurn = true;
                    _textInfoInGame.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("ingameturn"));
                    ProcessAceDosNotInHand();
                } else {
                    _textInfoInGame.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("ingameotherturn")) + " " + ArabicFixer.Fix(msg.ScriptData.GetString("nextPName"));
                    _myTurn = false;
                }
            } else {
                _gamePanel.gameObject.SetActive(false);
                _textInfoPanel.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("error"));
                _infoPanel.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Sets _matchEnded first, so no later turn message can redraw the board, then freezes time
        /// and shows the end panel.
        /// </summary>
        private void WinHandler(ChallengeWonMessage msg) {
            if(!string.Equals(msg.Challenge.ChallengeId, GlobalGameManager.instance._loadedChallenge))
                return;
            if(!msg.HasErrors) {
                _matchEnded = true;
                Time.timeScale = 0;
                _gamePanel.gameObject.SetActive(false);
                _endGamePanel.gameObject.SetActive(true);
                _endGameText.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("victory"));
            }
        }
        private void LoseHandler(ChallengeLostMessage msg) {
            if(!string.Equals(msg.Challenge.ChallengeId, GlobalGameManager.instance._loadedChallenge))
                return;
            if(!msg.HasErrors) {
                _matchEnded = true;
                Time.timeScale = 0;
                _gamePanel.gameObject.SetActive(false);
                _endGamePanel.gameObject.SetActive(true);
                // The defeat text is followed by the winner's name on a new line.
                _endGameText.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("defeat")) + " \n "
                    + ArabicFixer.Fix(msg.WinnerName);
            }
        }
        private void DrawHandler(ChallengeDrawnMessage msg) {
            if(!string.Equals(msg.Challenge.ChallengeId, GlobalGameManager.instance._loadedChallenge))
                return;
            if(!msg.HasErrors) {
                _matchEnded = true;
                Time.timeScale = 0;
                _gamePanel.gameObject.SetActive(false);
                _endGamePanel.gameObject.SetActive(true);
                _endGameText.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("draw"));
            }
        }
    }
}
