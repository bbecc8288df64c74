/*
 * Drives the main menu end to end by calling MenusManager.instance the way its buttons would,
 * against a World that loads the main scene and answers each request from JSON the test registers.
 * Each test builds a fresh World, usually signs in, registers answers with On before the action
 * that sends the matching request, then calls w.Frame() so the request is answered and the menu
 * reacts. Assertions read panel visibility, label text and colours, and the recorded request JSON,
 * looked up by event key or request class.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using ArabicSupport;
using Obretia;
using SmartLocalization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class MenuTests
{
    /// <summary>
    /// An answer carrying an error object; registered with On, it makes the service refuse that
    /// request so a test can check the reaction to a failure.
    /// </summary>
    const string Error = "{'error':{'code':'refused'}}";

    /// <summary>
    /// Reads the singleton on every access, so no reference to a manager from an earlier World is
    /// kept.
    /// </summary>
    static MenusManager M
    {
        get { return MenusManager.instance; }
    }

    /// <summary>
    /// activeInHierarchy is true only when the object and all its parents are active, so a panel
    /// left active under a hidden main menu still counts as not shown.
    /// </summary>
    static bool Shown(Component c)
    {
        return c.gameObject.activeInHierarchy;
    }

    // The i-th challenge button shown, pressed as the player would.
    static void Pick(int i)
    {
        // Passing false skips inactive objects, so only buttons in visible lists can be picked; an
        // index past the count throws from the list indexer.
        List<ChallengeInfo> shown = new List<ChallengeInfo>(Object.FindObjectsOfType<ChallengeInfo>(false));
        shown[i].GetComponent<Button>().onClick.Invoke();
    }

    [Fact]
    public void StartUpInTheDeviceLanguageWithTheTitleAndAPushToken()
    {
        // With the default en-US culture the language index is 0 and the title is English, with
        // the title panel up before any sign-in; the push token must already be set by start-up
        // alone.
        new World();
        Assert.Equal(0, GlobalGameManager.instance._curLg);
        Assert.Equal("Cards", M._titleText.text);
        Assert.True(Shown(M._titlePanel));
        Assert.False(Shown(M._mainMenuPanel));
        Assert.False(string.IsNullOrEmpty(GlobalGameManager.instance._firebaseToken));
    }

    [Fact]
    public void FrenchAndArabicDevicesStartInTheirLanguage()
    {
        new World("fr-FR");
        Assert.Equal(1, GlobalGameManager.instance._curLg);
        Assert.Equal("Cartes", M._titleText.text);
        // A second World reloads the scene under ar-MA, giving index 2; the title is compared
        // after ArabicFixer.Fix because the label holds the shaped form.
        new World("ar-MA");
        Assert.Equal(2, GlobalGameManager.instance._curLg);
        Assert.Equal(ArabicFixer.Fix("ورق"), M._titleText.text);
    }

    [Fact]
    public void SignInAppliesThePrefsAndListsTheRunningChallenges()
    {
        // The lg value from sign-in overrides the en-US device culture, and unlock 'yes' swaps the
        // watch-ad button for change-deck. SignIn still appends its prefs, so showCity 1 reads
        // 'Activé' and canResetName keeps renaming enabled.
        World w = new World().SignIn("'version':'0.22','lg':'fr','notifs':true,'stdDeck':true,'unlock':'yes'");
        Assert.True(Shown(M._mainMenuPanel));
        Assert.True(Shown(M._welcomePanel));
        Assert.False(Shown(M._titlePanel));
        Assert.Equal("Sam", M._dispNameLabel.text);
        Assert.Equal(1, GlobalGameManager.instance._curLg);
        Assert.Equal("Cartes", M._titleText.text);
        Assert.Equal("Afficher ma ville : Activé", M._toggCityText.text);
        Assert.Equal("Notifications : Activé", M._toggNotifsText.text);
        Assert.True(M._reqNewNameButton.interactable);
        Assert.True(Shown(M._changeDeckButt));
        Assert.False(Shown(M._watchAdButt));
        JsonObject list = w.Last("ListChallengeRequest");
        Assert.Equal("RUNNING", (string)list["state"]);
        Assert.Equal(0, (int)list["offset"]);
        Assert.Equal(1, M._chalStartedListContent.childCount);
        // The row label is game name, player count from maxP, then the last six characters of the
        // id: 'chal000001' gives '000001'.
        Assert.Equal("Dos \n 2 Joueurs \n000001", M._chalStartedListContent.GetChild(0).GetChild(0).GetComponent<Text>().text);
    }

    [Fact]
    public void AnOutdatedVersionStopsTheSignIn()
    {
        // Versions 0.22 and 0.25 pass elsewhere while 0.21 is stopped: the localized 'version'
        // message shows, the main menu stays hidden and no challenge list is ever requested.
        World w = new World().SignIn("'version':'0.21'");
        Assert.Equal(LanguageManager.Instance.GetTextValue("version"), M._textInfo.text);
        Assert.True(Shown(M._infoPanel));
        Assert.False(Shown(M._mainMenuPanel));
        Assert.Empty(w.SentAs("ListChallengeRequest"));
    }

    [Fact]
    public void RunningChallengesPageAndOpenTheirGame()
    {
        World w = new World().SignIn();
        // Menu 0 is the running-challenges panel; with one listed challenge the next-page button
        // stays disabled.
        M.ProcessMenu(0);
        w.Frame();
        Assert.False(M._nextPageStartedButt.interactable);
        // Called directly despite the disabled button: the offset moves by a page of ten (page 2
        // gives offset 10) and the previous button enables.
        M.PressedNextStartedChalsPage();
        w.Frame();
        Assert.Equal(10, (int)w.Last("ListChallengeRequest")["offset"]);
        Assert.True(M._prevPageStartedButt.interactable);
        Assert.Equal("2", M._pageResultsStartedChals.text);
        // Its nextPlayer is 'me', so the detail ends with the turn prompt in yellow and the play
        // button shows.
        Pick(0);
        Assert.True(Shown(M._playChalButton));
        Assert.EndsWith("It's your turn!", M._chalStartedDetailText.text);
        Assert.Equal(Color.yellow, M._chalStartedDetailText.color);
        // Even with the load refused, pressing play reaches the Dos scene and the load request
        // carries the picked id.
        w.On("load_dos_challenge", Error);
        M._playChalButton.onClick.Invoke();
        w.Frame();
        Assert.Equal("DosGameScene", SceneManager.GetActiveScene().name);
        Assert.Equal("chal000001", (string)w.Last("load_dos_challenge")["chal_id"]);
    }

    /// <summary>
    /// Two issued challenges, one created by 'me' and one by 'p2'; the create panel lists only the
    /// first.
    /// </summary>
    const string Issued = "{'challengeInstances':[{'challengeId':'mine00000001','shortCode':'ronda','state':'ISSUED','endDate':'2026-12-20T10:00:00Z','scriptData':{'maxP':3,'ronda_type':'21'},'challenger':{'id':'me','name':'Sam'},'accepted':[{'id':'me','name':'Sam'}]},"
        + "{'challengeId':'other0000001','shortCode':'dos','state':'ISSUED','endDate':'2026-12-20T10:00:00Z','scriptData':{'maxP':2},'challenger':{'id':'p2','name':'Ali'},'accepted':[]}]}";

    [Fact]
    public void CreateListsOwnChallengesCreatesAndRemoves()
    {
        World w = new World().SignIn().On("ListChallengeRequest", Issued);
        // Menu 1 lists ISSUED challenges; the count of own ones gates the create button.
        M.ProcessMenu(1);
        w.Frame();
        Assert.True(Shown(M._createChallengesPanel));
        Assert.Equal("ISSUED", (string)w.Last("ListChallengeRequest")["state"]);
        Assert.Equal(1, M._chalListContent.childCount);
        Assert.True(M._createChalButton.interactable);
        M.PressedSelectGameType();
        Assert.True(Shown(M._gameTypePanel));
        // Type 1 is Ronda with its '21' variant; picking it closes the type panel.
        M.HandleGameTypeSelection(1);
        Assert.Equal("Ronda 21 ", M._gameTypeLabel.text);
        Assert.False(Shown(M._gameTypePanel));
        // Setting a slider value fires its change handler, which rewrites the label.
        M._maxPSlider.value = 3;
        M._endtimeSlide.value = 2;
        Assert.Equal("Players 3", M._valueSlideMaxPText.text);
        Assert.Equal(" + 2 days", M._valueSlideText.text);
        // The request carries short code, player count and variant as ronda_extra, with endTime
        // two days ahead; the window allows a minute of drift.
        M.PressedCreateChallenge();
        w.Frame();
        JsonObject create = w.Last("CreateChallengeRequest");
        Assert.Equal("ronda", (string)create["challengeShortCode"]);
        Assert.Equal(3, (int)create["maxPlayers"]);
        Assert.Equal("21", (string)create["scriptData"]["ronda_extra"]);
        Assert.InRange(DateTime.Parse((string)create["endTime"]).ToUniversalTime(), DateTime.UtcNow.AddDays(2).AddMinutes(-1), DateTime.UtcNow.AddDays(2));
        // Three lists: the running one at sign-in, the issued one for the panel, and a relist
        // after creating.
        Assert.Equal(3, w.SentAs("ListChallengeRequest").Count);
        // The own issued challenge shows its participants and the remove button, which withdraws
        // by its id.
        Pick(0);
        Assert.Contains("Participants \nSam ", M._chalDetailText.text);
        Assert.True(Shown(M._removeChalButton));
        M.PressedRemoveChal();
        w.Frame();
        Assert.Equal("mine00000001", (string)w.Last("WithdrawChallengeRequest")["challengeInstanceId"]);
        M.PressedInfoCreateChals();
        Assert.True(Shown(M._tutoPanel));
    }

    [Fact]
    public void CreateIsRefusedWithoutAGameTypeAndDisabledAtTenOwn()
    {
        // Ten issued challenges all created by 'me', ids mine00000000 to mine00000009.
        string ten = "{'challengeInstances':[";
        for (int i = 0; i < 10; i++) ten += (i > 0 ? "," : "") + "{'challengeId':'mine0000000" + i + "','shortCode':'dos','state':'ISSUED','endDate':'2026-12-20T10:00:00Z','scriptData':{'maxP':2},'challenger':{'id':'me','name':'Sam'},'accepted':[]}";
        World w = new World().SignIn().On("ListChallengeRequest", ten + "]}");
        M.ProcessMenu(1);
        w.Frame();
        Assert.False(M._createChalButton.interactable);
        // Called directly with no game type chosen: nothing is sent and the localized error shows.
        M.PressedCreateChallenge();
        w.Frame();
        Assert.Empty(w.SentAs("CreateChallengeRequest"));
        Assert.True(Shown(M._infoPanel));
        Assert.Equal(LanguageManager.Instance.GetTextValue("error"), M._textInfo.text);
    }

    [Fact]
    public void FindShowsDetailsAndPlayerInfoThenJoins()
    {
        World w = new World().SignIn();
        w.On("FindChallengeRequest", "{'challengeInstances':[{'challengeId':'open00000002','shortCode':'ronda','state':'ISSUED','endDate':'2026-12-20T10:00:00Z','scriptData':{'maxP':4,'ronda_type':'41'},'challenger':{'id':'p2','name':'Ali'},'accepted':[{'id':'p2','name':'Ali'}]}]}");
        // With online false the text shows last seen, and city 'N/A' is shown as 'Not shared'.
        w.On("getPlayerInfo", "{'scriptData':{'playerInfo':{'name':'Ali','online':false,'lastSeen':'yesterday','country':'MA','city':'N/A'}}}");
        M.ProcessMenu(2);
        w.Frame();
        Assert.True(Shown(M._findChallengesPanel));
        JsonObject find = w.Last("FindChallengeRequest");
        // Find asks for PUBLIC challenges from offset 0; the row joins challenger, game, variant,
        // player count and the last six id characters.
        Assert.Equal("PUBLIC", (string)find["accessType"]);
        Assert.Equal(0, (int)find["offset"]);
        Assert.Equal("Ali \nronda 41 \n 4 Players \n000002", M._chalFindListContent.GetChild(0).GetChild(0).GetComponent<Text>().text);
        Pick(0);
        Assert.True(Shown(M._joinButton));
        Assert.Contains("Challenger\nAli\n", M._chalDetailFindDetailText.text);
        // Player info is requested with the challenger's id as pid.
        M.PressedDisplayPlayerInfoFindChal();
        w.Frame();
        Assert.Equal("p2", (string)w.Last("getPlayerInfo")["pid"]);
        Assert.Equal("Name\nAli\nLast seen\nyesterday\nCountry\nMA \nCity\nNot shared", M._playerInfoFindChalText.text);
        // Joining sends the picked id and the find list is requested again, giving two find
        // requests.
        M.PressedJoinChallenge();
        w.Frame();
        Assert.Equal("open00000002", (string)w.Last("JoinChallengeRequest")["challengeInstanceId"]);
        Assert.Equal(2, w.SentAs("FindChallengeRequest").Count);
        M.PressedNextAvailableChalsPage();
        w.Frame();
        Assert.Equal(10, (int)w.Last("FindChallengeRequest")["offset"]);
    }

    [Fact]
    public void LeaderboardShowsTopThreeAndOwnRankPerGame()
    {
        World w = new World().SignIn();
        w.On("LeaderboardDataRequest", "{'data':[{'userId':'p2','userName':'Ali','points':50},{'userId':'me','userName':'Sam','points':42}]}");
        // The own entry is keyed by the leaderboard short code.
        w.On("GetLeaderboardEntriesRequest", "{'dos_ld':{'userName':'Sam','rank':2,'points':42}}");
        // Menu 3 opens on dos_ld; the other name stays black, the own points turn yellow, and the
        // rank line quotes rank and points.
        M.ProcessMenu(3);
        w.Frame();
        Assert.True(Shown(M._statsPanel));
        Assert.Equal("dos_ld", (string)w.Last("LeaderboardDataRequest")["leaderboardShortCode"]);
        Assert.Equal("Ali", M._statsNamesList[0].text);
        Assert.Equal(Color.black, M._statsNamesList[0].color);
        Assert.Equal("Sam", M._statsNamesList[1].text);
        Assert.Equal("42", M._statsPointsList[1].text);
        Assert.Equal(Color.yellow, M._statsPointsList[1].color);
        Assert.Equal("Sam is ranked 2 ! \nScore:  42 ! ", M._myRankText.text);
        // An empty entry under ronda_ld means not ranked, giving the localized 'notranked' text
        // after switching.
        w.On("GetLeaderboardEntriesRequest", "{'ronda_ld':{}}");
        M.PressedLDType();
        w.Frame();
        Assert.Equal("Ronda", M._LDTypeButtonText.text);
        Assert.Equal("ronda_ld", (string)w.Last("LeaderboardDataRequest")["leaderboardShortCode"]);
        Assert.Equal(LanguageManager.Instance.GetTextValue("notranked"), M._myRankText.text);
    }

    [Fact]
    public void OptionsToggleChangeLanguageAndRequestAName()
    {
        World w = new World().SignIn();
        // Menu 4 is options; sign-in gave showCity 1 and notifs false, so each toggle sends the
        // flipped value.
        M.ProcessMenu(4);
        Assert.True(Shown(M._optionsPanel));
        M.ToggleShowCity();
        w.Frame();
        Assert.Equal(0, (int)w.Last("toggle_city")["val"]);
        Assert.Equal("Show my city : Off", M._toggCityText.text);
        M.ToggleShowNotifs();
        w.Frame();
        Assert.Equal(1, (int)w.Last("toggle_notifs")["val"]);
        Assert.Equal("Notifications : On", M._toggNotifsText.text);
        // From English the switch asks for fr, and all labels, toggles included, are rewritten in
        // French.
        M.PressedChangeLanguage();
        w.Frame();
        Assert.Equal("fr", (string)w.Last("switch_lg")["lg"]);
        Assert.Equal("Cartes", M._titleText.text);
        Assert.Equal("Afficher ma ville : Désactivé", M._toggCityText.text);
        M.PressedReqNewName();
        Assert.True(Shown(M._displayNamePanel));
        // The name input is child 1 of the display-name panel.
        M._displayNamePanel.GetChild(1).GetComponent<InputField>().text = "Samir";
        M.ProcessDisplayName();
        w.Frame();
        Assert.Equal("Samir", (string)w.Last("request_name")["dispname"]);
        Assert.True(Shown(M._optionsPanel));
        // After one name request renaming is disabled.
        Assert.False(M._reqNewNameButton.interactable);
    }

    [Fact]
    public void OptionsRevertWhatTheServiceRefusesAndSendNoEmptyName()
    {
        World w = new World().SignIn().On("toggle_country", Error).On("switch_lg", Error);
        M.ProcessMenu(4);
        // Sign-in gave showCountry 0; after the refusal the flag is still false and the info panel
        // explains.
        M.ToggleShowCountry();
        w.Frame();
        Assert.False(GlobalGameManager.instance._showCountry);
        Assert.True(Shown(M._infoPanel));
        M.PressedBack();
        M.PressedChangeLanguage();
        w.Frame();
        // A refused switch keeps language 0 and the English title.
        Assert.Equal(0, GlobalGameManager.instance._curLg);
        Assert.Equal("Cards", M._titleText.text);
        M.PressedBack();
        M.PressedReqNewName();
        // With the input left empty nothing is sent and the name panel stays open.
        M.ProcessDisplayName();
        w.Frame();
        Assert.Empty(w.SentAs("request_name"));
        Assert.True(Shown(M._displayNamePanel));
    }

    [Fact]
    public void BotMatchCreatesTheChosenGameAndOpensIt()
    {
        World w = new World().SignIn().On("CreateChallengeRequest", "{'challengeInstanceId':'bot000000001'}").On("load_ronda_challenge", Error);
        M.ProcessMenu(5);
        Assert.True(Shown(M._botsPanel));
        // Two presses of the type button land on Ronda 41 and one press of the count button on
        // three players.
        M.PressedBotMatchType();
        M.PressedBotMatchType();
        M.PressedNumBots();
        Assert.Equal("Ronda 41 ", M._typeBotButt.transform.GetChild(0).GetComponent<Text>().text);
        Assert.Equal(" 3 Players", M._NumBotButt.transform.GetChild(0).GetComponent<Text>().text);
        // Created like a normal challenge, flagged by bot 'oui' with the variant as ronda_extra.
        M.PressedStartBotMatch();
        w.Frame();
        JsonObject create = w.Last("CreateChallengeRequest");
        Assert.Equal("ronda", (string)create["challengeShortCode"]);
        Assert.Equal(3, (int)create["maxPlayers"]);
        Assert.Equal("oui", (string)create["scriptData"]["bot"]);
        Assert.Equal("41", (string)create["scriptData"]["ronda_extra"]);
        // Only after a further frame is the Ronda scene active, and its load uses the id from the
        // create answer.
        w.Frame();
        Assert.Equal("RondaGameScene", SceneManager.GetActiveScene().name);
        Assert.Equal("bot000000001", (string)w.Last("load_ronda_challenge")["chal_id"]);
    }

    [Fact]
    public void DecksRewardAVideoUnlockAndChangeTheDeck()
    {
        World w = new World().SignIn();
        // Each reward image takes the alternative deck's sprite named from its two values: 'dheb'
        // and '12' give 'dheb_12'.
        w.On("get_reward", "{'scriptData':{'reward':[{'Lwyen':'copas','Nemra':'1'},{'Lwyen':'dheb','Nemra':'12'}]}}");
        M.ProcessMenu(7);
        Assert.True(Shown(M._decksPanel));
        Assert.Equal(LanguageManager.Instance.GetTextValue("wait4ad"), M._deckLabel.text);
        // The reward request goes out on the next frame, not on the press.
        M.WatchVideoAd();
        Assert.Empty(w.SentAs("get_reward"));
        w.Frame();
        Assert.Single(w.SentAs("get_reward"));
        Assert.True(Shown(M._rewardImg[1]));
        Assert.Same(Scenes._alternativeDeck.GetSprite("dheb_12"), M._rewardImg[1].sprite);
        Assert.Equal("Your reward ! ", M._deckLabel.text);
        // A reward with unlock 'yes' and no cards unlocks the deck and swaps the buttons.
        w.On("get_reward", "{'scriptData':{'unlock':'yes','reward':[]}}");
        M.WatchVideoAd();
        w.Frame();
        Assert.True(GlobalGameManager.instance._deckUnlocked);
        Assert.True(Shown(M._changeDeckButt));
        Assert.False(Shown(M._watchAdButt));
        // Signed in with stdDeck true, changing the deck sends val 0 and the button then names the
        // illustrated deck.
        M.changeDeck();
        w.Frame();
        Assert.Equal(0, (int)w.Last("toggle_deck")["val"]);
        Assert.Equal("Illustrated deck", M._changeDeckButt.transform.GetChild(0).GetComponent<Text>().text);
    }

    [Fact]
    public void BackReopensTheLastPanelAndQuitEnds()
    {
        World w = new World().SignIn().On("toggle_city", Error);
        M.ProcessMenu(4);
        M.ToggleShowCity();
        w.Frame();
        // Back closes the info panel left by the refused toggle and shows options inside the main
        // menu again.
        M.PressedBack();
        Assert.False(Shown(M._infoPanel));
        Assert.True(Shown(M._optionsPanel));
        Assert.True(Shown(M._mainMenuPanel));
        bool quit = false;
        // QuitApp must raise Unity's quitting event, and the GS connection is unavailable
        // afterwards.
        Application.quitting += () => quit = true;
        M.QuitApp();
        Assert.True(quit);
        Assert.False(GameSparks.Core.GS.Available);
    }
}
