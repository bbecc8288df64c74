// The Dos game (DESIGN.md jobs 11 to 16): DosGameManager and Card in the start's DosGameScene.
using System.Text.Json.Nodes;
using Obretia;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Tests drive a World with Push, Tap, Draw and Frame and check the fields of
/// DosGameManager.instance, read again after each scene load, as the load test does for its second
/// World.
/// </summary>
public class DosTests
{
    /// <summary>
    /// Their sprites read copas_5 dheb_9 copas_7, as Hand shows them. On the copas 3 of Load the
    /// tests see copas_5 played at once, dheb_9 refused and copas_7 held back for a colour.
    /// </summary>
    const string Cards = "{'lwyen':'copas','nemra':'5'},{'lwyen':'dheb','nemra':'9'},{'lwyen':'copas','nemra':'7'}";

    // The load's script data: this hand, colour copas on copas 3, these factors and next player.
    static string Load(string hand = Cards, int ace = 0, int dos = 0, string next = "me")
    {
        // Example: Load(Cards, 1, 2, "p2") gives aceFactor 1, dosFactor 2 and p2 next. The local
        // player me carries no count, so the score the load test expects, 3, is the hand's size;
        // p2 has count 4 and online false.
        return "{'hand':[" + hand + "],'playColor':'copas','topCard':{'l':'copas','n':'3'},'aceFactor':" + ace + ",'dosFactor':" + dos
            + ",'deckCount':30,'playersData':[{'id':'me'},{'id':'p2','dispName':'Ali','count':4,'online':false}],'nextPlayerId':'"
            + next + "','nextPlayerName':'Ali'}";
    }

    static World Open(string scriptData)
    {
        return new World().OpenGame("DosGameScene", "load_dos_challenge", scriptData);
    }

    // A turn taken: next player, factors, colour (top card: that colour's 4) and challenge.
    static string Turn(string next, int ace = 0, int dos = 0, string colour = "copas", string chal = "chal000001")
    {
        // Top card keys here are capitalised, unlike the load's l and n. Example: Turn("me", 0, 0,
        // "dheb") gives top card dheb_4, colour dheb, deck 25 and scores 3 and 2. Any chal but the
        // loaded one makes a message to be ignored.
        return "{'@class':'.ChallengeTurnTakenMessage','challenge':{'challengeId':'" + chal + "','nextPlayer':'" + next + "','scriptData':{}},'scriptData':{'playColor':'"
            + colour + "','aceFactor':" + ace + ",'dosFactor':" + dos + ",'topCard':{'Lwyen':'" + colour + "','Nemra':'4'},'deckCount':25,"
            + "'handsCounts':{'me':3,'p2':2},'onlineStatus':{'me':'y','p2':'y'},'nextPName':'Ali'}}";
    }

    static string Script(string extCode, string chal = "chal000001")
    {
        // extCode is aces, doss or nomorecards in these tests; the count 4 is what the doss text
        // shows as cards to draw.
        return "{'@class':'.ScriptMessage','extCode':'" + extCode + "','data':{'chal_id':'" + chal + "','who':'Ali','count':4}}";
    }

    static string End(string kind, string chal = "chal000001")
    {
        // kind is Won, Lost or Drawn, giving classes such as .ChallengeWonMessage; winnerName is
        // what the Lost text shows.
        return "{'@class':'.Challenge" + kind + "Message','winnerName':'Ali','challenge':{'challengeId':'" + chal + "','scriptData':{}}}";
    }

    static string NewCards(string cards)
    {
        // The combo's answer: the tests see these cards added at the end of the hand, in this
        // order.
        return "{'scriptData':{'newCards':[" + cards + "]}}";
    }

    // The sprites of the cards in hand, in order.
    static string Hand()
    {
        // Children are read in order, so the string also checks where a new card lands.
        Transform hand = DosGameManager.instance._handViewContent;
        string cards = string.Empty;
        for (int i = 0; i < hand.childCount; i++)
        {
            cards += (i > 0 ? " " : string.Empty) + hand.GetChild(i).GetComponent<Image>().sprite.name;
        }
        return cards;
    }

    static void Draw(World w)
    {
        // One frame follows the call; DrawFromTheDeck calls GrabCardFromDeck once with no frame
        // before this, so this draw comes before that one's answer.
        DosGameManager.instance.GrabCardFromDeck();
        w.Frame();
    }

    // Taps the card, that many times before the next frame.
    static void Tap(World w, string card, int times = 1)
    {
        // Only the first card with that sprite is tapped; with times 2 both clicks fire before the
        // single frame, and a card not in hand fails the test.
        Transform hand = DosGameManager.instance._handViewContent;
        for (int i = 0; i < hand.childCount; i++)
        {
            if (hand.GetChild(i).GetComponent<Image>().sprite.name != card) continue;
            for (int t = 0; t < times; t++) hand.GetChild(i).GetComponent<Button>().onClick.Invoke();
            w.Frame();
            return;
        }
        Assert.Fail("no " + card + " in hand");
    }

    // The last request with this key, for the loaded challenge.
    static JsonObject Sent(World w, string key)
    {
        // Fails unless the last request with the key names the loaded challenge, so a bare Sent(w,
        // key) is itself the check that such a request went out.
        JsonObject request = w.Last(key);
        Assert.Equal("chal000001", (string)request["chal_id"]);
        return request;
    }

    static string Info()
    {
        return DosGameManager.instance._textInfoInGame.text;
    }

    static void AssertHandEnabled(bool enabled)
    {
        // Every card's button must match; an empty hand passes.
        Transform hand = DosGameManager.instance._handViewContent;
        for (int i = 0; i < hand.childCount; i++)
        {
            Assert.Equal(enabled, hand.GetChild(i).GetComponent<Button>().interactable);
        }
    }

    [Fact]
    public void LoadShowsTheMatch()
    {
        World w = Open(Load(Cards, 1, 2, "p2"));
        DosGameManager d = DosGameManager.instance;
        Sent(w, "load_dos_challenge");
        Assert.Equal("copas_5 dheb_9 copas_7", Hand());
        // The atlas keeps one sprite per name, so Same shows the top card's sprite is the standard
        // deck's copas_3.
        Assert.Same(Scenes._standardDeck.GetSprite("copas_3"), d._topCardImg.sprite);
        Assert.Equal("copas", d._playColorImg.sprite.name);
        Assert.Equal(1, d._aceFactor);
        Assert.Equal(2, d._dosFactor);
        Assert.Equal("30", d._deckCountText.text);
        Assert.Equal("Sam", d._playersNames[0].text);
        Assert.Equal("3", d._playersScores[0].text);
        Assert.True(d._playersNames[1].gameObject.activeSelf);
        Assert.Equal("Ali", d._playersNames[1].text);
        Assert.Equal("4", d._playersScores[1].text);
        // online false gives red; LiveMessages sees green once onlineStatus is y.
        Assert.Equal(Color.red, d._playersOnlineImgs[1].color);
        Assert.Equal("Waiting for Ali", Info());
        // aceFactor is 1 but the turn is p2's, so no ace_combo goes out; with the same factor on
        // the player's own turn, TurnStartSendsThePenaltyWithNoneInHand sees one sent at load.
        Assert.Empty(w.SentAs("ace_combo"));

        // No loaded challenge: the error panel and no load.
        w = new World().SignIn();
        SceneManager.LoadScene("DosGameScene");
        w.Frame();
        d = DosGameManager.instance;
        Assert.Empty(w.SentAs("load_dos_challenge"));
        Assert.False(d._gamePanel.gameObject.activeSelf);
        Assert.True(d._infoPanel.gameObject.activeSelf);
        Assert.Equal("Something went wrong. Please check your connection and try again.", d._textInfoPanel.text);
    }

    [Fact]
    public void PlayACard()
    {
        World w = Open(Load());
        // copas_5 matches the colour, so it goes out with an empty chosenColor, leaves the hand
        // and drops the score from 3 to 2; the turn passes at once.
        Tap(w, "copas_5");
        JsonObject play = Sent(w, "play_card");
        Assert.Equal("copas", (string)play["l"]);
        Assert.Equal("5", (string)play["n"]);
        Assert.Equal("", (string)play["chosenColor"]);
        Assert.Equal("dheb_9 copas_7", Hand());
        Assert.Equal("2", DosGameManager.instance._playersScores[0].text);
        Assert.False(DosGameManager.instance._myTurn);
    }

    [Fact]
    public void NotYourTurnOrUnplayableSendsNothing()
    {
        World w = Open(Load(Cards, 0, 0, "p2"));
        // Three refusals follow: a tap and a draw on the other player's turn, then dheb_9 on the
        // player's own turn; the unchanged count shows none sent anything.
        int sent = w.Sent.Count;
        Tap(w, "copas_5");
        Assert.Equal("It's not your turn.", Info());
        w.Push(Turn("p2"));
        Draw(w);
        Assert.Equal("It's not your turn.", Info());
        w.Push(Turn("me"));
        Tap(w, "dheb_9");
        Assert.Equal("You can't play this card.", Info());
        Assert.Equal(sent, w.Sent.Count);
        Assert.Equal("copas_5 dheb_9 copas_7", Hand());
    }

    [Fact]
    public void SevenWaitsForAColour()
    {
        World w = Open(Load());
        DosGameManager d = DosGameManager.instance;
        int sent = w.Sent.Count;
        // A seven sends nothing yet: the colour panel opens and every card's button stays disabled
        // until a colour is picked.
        Tap(w, "copas_7");
        Assert.Equal(sent, w.Sent.Count);
        Assert.True(d._colorSelectPanel.gameObject.activeSelf);
        Assert.Equal("siofa", d._colorSelectPanel.GetChild(2).GetComponent<Image>().sprite.name);
        AssertHandEnabled(false);

        // Index 2 is the panel child whose sprite is siofa, and that name becomes chosenColor; the
        // seven then leaves the hand and the cards are enabled again.
        d.handle7Card(2);
        w.Frame();
        JsonObject play = Sent(w, "play_card");
        Assert.Equal("copas", (string)play["l"]);
        Assert.Equal("7", (string)play["n"]);
        Assert.Equal("siofa", (string)play["chosenColor"]);
        Assert.False(d._colorSelectPanel.gameObject.activeSelf);
        Assert.Equal("copas_5 dheb_9", Hand());
        Assert.Equal("2", d._playersScores[0].text);
        AssertHandEnabled(true);
    }

    [Fact]
    public void PendingAcesAndTwosOnPlay()
    {
        // An ace in hand and aceFactor 1 on the player's turn: nothing goes out at load, but
        // tapping a non-ace sends ace_combo instead of play_card and keeps the card.
        World w = Open(Load("{'lwyen':'copas','nemra':'5'},{'lwyen':'copas','nemra':'1'},{'lwyen':'copas','nemra':'2'}", 1));
        Assert.Empty(w.SentAs("ace_combo"));
        Tap(w, "copas_5");
        Sent(w, "ace_combo");
        Assert.Empty(w.SentAs("play_card"));
        Assert.Equal("copas_5 copas_1 copas_2", Hand());
        w.Push(Turn("me", 1));
        Tap(w, "copas_1");
        Assert.Equal("1", (string)w.Last("play_card")["n"]);

        // dosFactor 2 with a two in hand: two quick taps on a non-two give one dos_combo and no
        // play_card, and the combo's two cards join the end of the hand.
        w.On("dos_combo", NewCards("{'Lwyen':'dheb','Nemra':'8'},{'Lwyen':'zrawet','Nemra':'6'}"));
        w.Push(Turn("me", 0, 2));
        Tap(w, "copas_5", 2); // the second tap comes before the first one's answer
        Sent(w, "dos_combo");
        Assert.Single(w.SentAs("play_card"));
        Assert.Equal("copas_5 copas_2 dheb_8 zrawet_6", Hand());
        w.Push(Turn("me", 0, 2));
        // The two itself plays normally and no further combo is sent.
        Tap(w, "copas_2");
        Assert.Equal("2", (string)w.Last("play_card")["n"]);
        Assert.Single(w.SentAs("dos_combo"));
    }

    [Fact]
    public void DrawFromTheDeck()
    {
        World w = Open(Load("{'lwyen':'copas','nemra':'1'},{'lwyen':'copas','nemra':'2'}"));
        w.On("dos_pull_card", "{'scriptData':{'card':{'Lwyen':'dheb','Nemra':'8'}}}");
        w.On("dos_combo", NewCards("{'Lwyen':'siofa','Nemra':'6'},{'Lwyen':'zrawet','Nemra':'3'}"));
        DosGameManager.instance.GrabCardFromDeck();
        Draw(w); // refused: the first one's answer is on its way
        Sent(w, "dos_pull_card");
        Assert.Equal("copas_1 copas_2 dheb_8", Hand());

        // With both factors pending, a draw sends only ace_combo, even with an ace in hand, and
        // pulls no card.
        w.Push(Turn("me", 1, 2));
        Draw(w);
        Sent(w, "ace_combo");
        Assert.Empty(w.SentAs("dos_combo"));
        Assert.Single(w.SentAs("dos_pull_card"));

        // With only dosFactor left, a draw sends dos_combo instead of pulling, and its two cards
        // join the hand.
        w.Push(Turn("me", 0, 2));
        Draw(w);
        Sent(w, "dos_combo");
        Assert.Equal("copas_1 copas_2 dheb_8 siofa_6 zrawet_3", Hand());
    }

    [Fact]
    public void TurnStartSendsThePenaltyWithNoneInHand()
    {
        World w = Open(Load("{'lwyen':'copas','nemra':'5'},{'lwyen':'copas','nemra':'2'}", 1));
        // aceFactor 1 on the player's turn with no ace in hand: ace_combo goes out at load, with
        // no tap.
        Assert.Equal("Your turn", Info());
        Sent(w, "ace_combo");

        w.On("dos_combo", NewCards("{'Lwyen':'dheb','Nemra':'8'}"));
        // A two in hand holds back the automatic dos_combo; once copas_2 is played none is left,
        // and the next message, with dosFactor 4, brings the one combo whose dheb_8 joins the
        // hand.
        w.Push(Turn("me", 0, 2));
        Assert.Empty(w.SentAs("dos_combo"));
        Tap(w, "copas_2");
        GameSparks.Core.GS.Push(World.J(Turn("me", 0, 4)));
        Draw(w); // refused: the automatic combo's answer is on its way
        Assert.Single(w.SentAs("dos_combo"));
        Sent(w, "dos_combo");
        Assert.Equal("copas_5 dheb_8", Hand());
    }

    [Fact]
    public void LiveMessages()
    {
        World w = Open(Load(Cards, 0, 0, "p2"));
        DosGameManager d = DosGameManager.instance;
        // One turn message refreshes the whole board and hands the turn to the player.
        w.Push(Turn("me", 0, 0, "dheb"));
        Assert.Equal("dheb_4", d._topCardImg.sprite.name);
        Assert.Equal("dheb", d._playColorImg.sprite.name);
        Assert.Equal("25", d._deckCountText.text);
        Assert.Equal("3", d._playersScores[0].text);
        Assert.Equal("2", d._playersScores[1].text);
        Assert.Equal(Color.green, d._playersOnlineImgs[1].color);
        Assert.Equal("Your turn", Info());
        w.Push(Turn("p2"));
        Assert.Equal("Waiting for Ali", Info());

        w.Push(Script("aces"));
        Assert.Equal("Ali : Ace combo!", d._specialMoveText.text);
        // The text outlasts Frame(4) and is gone after one more Frame(1), so it clears between 4
        // and 5 of those units after the message.
        w.Frame(4);
        Assert.Equal("Ali : Ace combo!", d._specialMoveText.text);
        w.Frame(1);
        Assert.Equal("", d._specialMoveText.text);
        w.Push(Script("doss"));
        Assert.Equal("Ali : Stacked twos, cards to draw : 4", d._specialMoveText.text);
        w.Frame(5);
        Assert.Equal("", d._specialMoveText.text);

        // nomorecards ends in a draw, as Drawn does. Each row resets both panels after its checks,
        // so the next message starts from the game panel.
        string[,] ends = { { Script("nomorecards"), "It's a draw!" }, { End("Won"), "Victory!" },
            { End("Lost"), "Defeat! Winner: \n Ali" }, { End("Drawn"), "It's a draw!" } };
        for (int i = 0; i < ends.GetLength(0); i++)
        {
            w.Push(ends[i, 0]);
            Assert.False(d._gamePanel.gameObject.activeSelf);
            Assert.True(d._endGamePanel.gameObject.activeSelf);
            Assert.Equal(ends[i, 1], d._endGameText.text);
            d._gamePanel.gameObject.SetActive(true);
            d._endGamePanel.gameObject.SetActive(false);
        }
    }

    [Fact]
    public void EndOfMatchFreezesTimeAndTheBoard()
    {
        foreach (string end in new string[] { Script("nomorecards"), End("Won"), End("Lost"), End("Drawn") })
        {
            // A fresh World for each end. Frame(10) is twice what clears the text in LiveMessages,
            // yet it stays, and a later turn leaves the top card and info as loaded.
            World w = Open(Load(Cards, 0, 0, "p2"));
            DosGameManager d = DosGameManager.instance;
            w.Push(Script("aces"));
            w.Push(end);
            w.Frame(10);
            Assert.Equal("Ali : Ace combo!", d._specialMoveText.text);
            w.Push(Turn("me", 0, 0, "dheb"));
            Assert.Equal("copas_3", d._topCardImg.sprite.name);
            Assert.Equal("Waiting for Ali", Info());
        }
    }

    [Fact]
    public void OtherChallengesAreIgnored()
    {
        World w = Open(Load(Cards, 0, 0, "p2"));
        DosGameManager d = DosGameManager.instance;
        const string other = "chal000002";
        string[] messages = { Turn("me", 0, 0, "dheb", other), Script("aces", other), Script("doss", other),
            Script("nomorecards", other), End("Won", other), End("Lost", other), End("Drawn", other) };
        // Every kind of message, aimed at chal000002, is dropped: board, text, panels and
        // Time.timeScale keep their loaded values.
        foreach (string m in messages) w.Push(m);
        Assert.Equal("Waiting for Ali", Info());
        Assert.Equal("copas_3", d._topCardImg.sprite.name);
        Assert.Equal("", d._specialMoveText.text);
        Assert.True(d._gamePanel.gameObject.activeSelf);
        Assert.False(d._endGamePanel.gameObject.activeSelf);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void LeaveTheGame()
    {
        World w = new World();
        // Taken before the game opens, to compare with the managers after closing.
        MenusManager menus = MenusManager.instance;
        GlobalGameManager global = GlobalGameManager.instance;
        w.OpenGame("DosGameScene", "load_dos_challenge", Load());
        DosGameManager d = DosGameManager.instance;

        // PressedBack leaves the error panel for the game.
        w.On("play_card", "{'error':{'challengeInstanceId':'gone'}}");
        Tap(w, "copas_5");
        Assert.True(d._infoPanel.gameObject.activeSelf);
        d.PressedBack();
        Assert.False(d._infoPanel.gameObject.activeSelf);
        Assert.True(d._gamePanel.gameObject.activeSelf);

        // PressedCloseGame, even from a frozen end of match: the menu, signed in again at once.
        w.Push(End("Won"));
        // Sign-ins so far, so that closing must add exactly one.
        int signIns = w.SentAs("DeviceAuthenticationRequest").Count;
        d.PressedCloseGame();
        w.Frame();
        Assert.Equal("MainScene", SceneManager.GetActiveScene().name);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(signIns + 1, w.SentAs("DeviceAuthenticationRequest").Count);
        Assert.True(MenusManager.instance != null);
        Assert.NotSame(menus, MenusManager.instance);
        Assert.Same(global, GlobalGameManager.instance);
        Assert.True(DosGameManager.instance == null);
        Assert.Equal("", global._loadedChallenge);
        Assert.True(MenusManager.instance._welcomePanel.gameObject.activeSelf);
        w.Frame();
        w.Frame();
        Assert.Equal(1, MenusManager.instance._chalStartedListContent.childCount);
    }
}
