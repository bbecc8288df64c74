// Ronda (RondaGameScene): load, play, live messages and leaving, through the start's scene.
using System;
using System.Collections.Generic;
using System.Linq;
using Obretia;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each test opens a fresh game through Open, feeds service messages with Script and Turn, and
/// reads the screen back as short strings, so whole states compare in one assertion.
/// </summary>
public class RondaTests
{
    /// <summary>
    /// After the game is closed this compares equal to null, which Leave checks.
    /// </summary>
    static RondaGameManager R
    {
        get { return RondaGameManager.instance; }
    }

    // TRStatus, TR and RT values are localization keys. Opens chal000001: hand 0_2 1_5 2_7 3_9, table 3_5 1_2, last played 1_2; players p2 (Ali), me (Sam), p3 (Lina).
    static World Open(string next, string derba = "")
    {
        // next sets whose turn it is and derba is spliced raw into the derbaCards array. Hand
        // cards use lower-case keys while table and derba cards use capitalized ones, and both are
        // read.
        return new World().OpenGame("RondaGameScene", "load_ronda_challenge",
            "{'hand':[{'lwyen':'0','nemra':'2'},{'lwyen':'1','nemra':'5'},{'lwyen':'2','nemra':'7'},{'lwyen':'3','nemra':'9'}]," +
            "'tabla':[{'Lwyen':'3','Nemra':'5'},{'Lwyen':'1','Nemra':'2'}],'lastPlayedCard':{'l':'1','n':'2'},'derbaCards':[" + derba + "]," +
            "'playersData':[{'id':'p2','dispName':'Ali','eaten':4,'points':1,'online':true},{'id':'me','dispName':'Sam','eaten':6,'points':2,'online':false}," +
            "{'id':'p3','dispName':'Lina','eaten':0,'points':3,'online':false}],'TRStatus':{'me':'ronda','p2':'na','p3':'ronda'}," +
            "'nextPlayerId':'" + next + "','nextPlayerName':'Ali'}");
    }

    static void Script(World w, string code, string data, string chal = "chal000001")
    {
        // data is a member list without braces, placed after chal_id; Push runs a frame so the
        // effect shows at once.
        w.Push("{'@class':'.ScriptMessage','extCode':'" + code + "','data':{'chal_id':'" + chal + "'," + data + "}}");
    }

    static void Turn(World w, string next, string derba = "", string chal = "chal000001")
    {
        // Every turn message carries fixed scores (me 8/3, p2 5/2, p3 1/0), so any Turn overwrites
        // the score column.
        w.Push("{'@class':'.ChallengeTurnTakenMessage','challenge':{'challengeId':'" + chal + "','nextPlayer':'" + next + "','scriptData':{'scores':" +
            "{'me':{'eaten':8,'points':3},'p2':{'eaten':5,'points':2},'p3':{'eaten':1,'points':0}}}},'scriptData':{'derba':[" + derba + "],'nextPName':'Ali'}}");
    }

    static List<Button> Hand()
    {
        // Built from the current children, so a list taken earlier keeps its buttons after cards
        // leave the hand.
        List<Button> cards = new List<Button>();
        for (int i = 0; i < R._handViewContent.childCount; i++) cards.Add(R._handViewContent.GetChild(i).GetComponent<Button>());
        return cards;
    }

    static string Sprites(IEnumerable<Image> images)
    {
        // A disabled image reads '-', an enabled one with no sprite 'null', any other its sprite
        // name, the two card values joined by '_', as in '0_2'.
        return string.Join(" ", images.Select(i => !i.enabled ? "-" : i.sprite == null ? "null" : i.sprite.name));
    }

    static string HandText()
    {
        return Sprites(Hand().Select(b => b.GetComponent<Image>()));
    }

    // The first 6 of the 12 slots.
    static string Table()
    {
        return Sprites(R._tablaSlots.Take(6));
    }

    static string Derba()
    {
        List<Image> images = new List<Image>();
        for (int i = 0; i < 3; i++) images.Add(R._derbaObj.GetChild(i).GetComponent<Image>());
        return Sprites(images);
    }

    // The shown player rows: name, score and status label.
    static string Rows()
    {
        List<string> rows = new List<string>();
        for (int i = 0; i < 4; i++)
        {
            // Each shown row reads name, eaten/points and, when the status label is active, its
            // text: eaten 6 and points 2 give '6/2'. An active but empty label leaves a trailing
            // space.
            if (R._playersNames[i].gameObject.activeSelf) rows.Add(R._playersNames[i].text + " " + R._playersScores[i].text + (R._playersRTLabels[i].gameObject.activeSelf ? " " + R._playersRTLabels[i].text : ""));
        }
        return string.Join("|", rows);
    }

    // Taps a card; the service's answer arrives on the next frame.
    static void Tap(World w, Button card)
    {
        card.onClick.Invoke();
        w.Frame();
    }

    static void Played(World w, string key, string l, string n)
    {
        Assert.Equal("chal000001", (string)w.Last(key)["chal_id"]);
        // Checks the last request of that key names the open challenge and the card's l and n
        // values.
        Assert.Equal(l + "_" + n, (string)w.Last(key)["l"] + "_" + (string)w.Last(key)["n"]);
    }

    [Fact]
    public void LoadMatch()
    {
        // Two pending derba cards fill two slots and leave the third disabled.
        World w = Open("p2", "{'Lwyen':'0','Nemra':'2'},{'Lwyen':'2','Nemra':'2'}");
        Assert.Equal("chal000001", (string)w.Last("load_ronda_challenge")["chal_id"]);
        Assert.Equal("0_2 1_5 2_7 3_9", HandText());
        Assert.Equal("3_5 1_2 - - - -", Table());
        Assert.Equal("0_2 2_2 -", Derba());
        // The own row comes first, then the others in load order; 'ronda' shows 'Ronda' and 'na'
        // shows 'Not shared'.
        Assert.Equal("Sam 6/2 Ronda|Ali 4/1 Not shared|Lina 0/3 Ronda", Rows());
        // Online images follow the rows: p2 (online) green, p3 red, slot 3 hidden with three
        // players.
        Assert.Equal(Color.green, R._playersOnlineImgs[1].color);
        Assert.Equal(Color.red, R._playersOnlineImgs[2].color);
        Assert.False(R._playersOnlineImgs[3].gameObject.activeSelf);
        Assert.Equal("Waiting for Ali", R._textInfoInGame.text);
    }

    [Fact]
    public void PlayCard()
    {
        World w = Open("me");
        Assert.Equal("Your turn", R._textInfoInGame.text);
        // 1_5 matches the table's 3_5 by number, so it is sent as an eat and leaves the hand.
        Tap(w, Hand()[1]);
        Played(w, "ronda_eat_cards", "1", "5");
        Assert.Equal("0_2 2_7 3_9", HandText());
        // Until a turn message arrives the turn is no longer the player's: the tap only shows a
        // notice, sends nothing and keeps the card.
        int sent = w.Sent.Count;
        Tap(w, Hand()[0]);
        Assert.Equal("It's not your turn.", R._textInfoInGame.text);
        Assert.Equal(sent, w.Sent.Count);
        Assert.Equal("0_2 2_7 3_9", HandText());
    }

    // Derba before eat before drop; pending derba cards make any card a derba.
    [Fact]
    public void PlayOrder()
    {
        World w = Open("me");
        List<Button> cards = Hand();
        // 0_2 shares its number with the last played 1_2, so it goes as a derba though 1_2 is also
        // on the table to eat.
        Tap(w, cards[0]);
        Played(w, "ronda_derba", "0", "2");
        Assert.Empty(w.SentAs("ronda_eat_cards"));
        Turn(w, "me");
        Tap(w, cards[1]);
        Played(w, "ronda_eat_cards", "1", "5");
        Turn(w, "me");
        // 2_7 matches neither table nor last played card, so it is dropped.
        Tap(w, cards[2]);
        Played(w, "ronda_drop_card", "2", "7");
        // A pending derba card makes 3_9 a derba though nothing matches it.
        Turn(w, "me", "{'Lwyen':'1','Nemra':'2'}");
        Tap(w, cards[3]);
        Played(w, "ronda_derba", "3", "9");
        Assert.Equal(2, w.SentAs("ronda_derba").Count);
        Assert.Equal("", HandText());
    }

    [Fact]
    public void LiveTable()
    {
        World w = Open("me");
        // Slots get x = 10 × (i + 1), so slot 1 sits at 20.
        for (int i = 0; i < 12; i++) R._tablaSlots[i].transform.position = new Vector3(10 * i + 10, 0, 0);
        // Eating empties the slot that held the named card.
        Script(w, "eatcards", "'serie':[{'Lwyen':'1','Nemra':'2'}]");
        Assert.Equal("3_5 - - - - -", Table());
        Tap(w, Hand()[0]); // the eaten last played card 1_2 no longer makes 0_2 a derba
        Played(w, "ronda_drop_card", "0", "2");
        // The dropped card fills the first empty slot, slot 1.
        Script(w, "dropcard", "'card':{'Lwyen':'0','Nemra':'7'}");
        Assert.Equal("3_5 0_7 - - - -", Table());
        Script(w, "derba", "'cards':[{'Lwyen':'1','Nemra':'7'}],'winner':'none'");
        Assert.Equal("1_7 - -", Derba());
        // 1_7 matches 0_7 in slot 1, and the derba holder moves to that slot's x.
        Assert.Equal(20f, R._derbaObj.position.x);
        Assert.Equal("Derba ! ", R._specialMoveText.text);
        Turn(w, "me"); // the derba is over
        Assert.Equal("- - -", Derba());
        Script(w, "dropcard", "'card':{'Lwyen':'2','Nemra':'9'}");
        // 2_9 went into slot 2; the new table's cards fill the next empty slots 3 and 4.
        Script(w, "newtable", "'table':[{'Lwyen':'2','Nemra':'1'},{'Lwyen':'3','Nemra':'4'}]");
        Assert.Equal("3_5 0_7 2_9 2_1 3_4 -", Table());
        Assert.Equal("New round", R._specialMoveText.text);
        Tap(w, Hand()[2]); // a new table forgets the last played card 2_9: 3_9 eats
        Played(w, "ronda_eat_cards", "3", "9");
        Script(w, "Missa", "'winner':'Ali'");
        Assert.Equal("- - - - - -", Table());
        Assert.Equal("Missa, the table is cleared ! Ali wins", R._specialMoveText.text);
        Script(w, "9a3a", "'winner':'Ali'");
        Assert.Equal("Ali wins the last card of the deck (Kaa)", R._specialMoveText.text);
        w.Frame(3f); // each text clears 5 s after the latest one
        Script(w, "lasthand", "'x':0");
        Assert.Equal("Last hand", R._specialMoveText.text);
        // Three seconds after 'Last hand' it still shows, though the earlier 9a3a text's five
        // seconds have run out; at 5.5 s it clears.
        w.Frame(3f);
        Assert.Equal("Last hand", R._specialMoveText.text);
        w.Frame(2.5f);
        Assert.Equal("", R._specialMoveText.text);
    }

    [Fact]
    public void LivePlayers()
    {
        World w = Open("me");
        // Only p2's status changes; the unknown id 'zz' is skipped.
        Script(w, "TR", "'TRList':[{'id':'p2','TR':'ronda'},{'id':'zz','TR':'na'}]");
        Assert.Equal("Sam 6/2 Ronda|Ali 4/1 Ronda|Lina 0/3 Ronda", Rows());
        // Each winner adds a 'Ronda <name> wins' line after a newline, and the message's scores
        // replace the rows' numbers.
        Script(w, "TRez", "'TRezList':[{'id':'p2','RT':'ronda'},{'id':'me','RT':'ronda'}]," +
            "'scores':{'me':{'eaten':9,'points':4},'p2':{'eaten':7,'points':1},'p3':{'eaten':2,'points':3}}");
        Assert.Equal("\nRonda Ali wins\nRonda Sam wins", R._specialMoveText.text);
        Assert.Equal("Sam 9/4 Ronda|Ali 7/1 Ronda|Lina 2/3 Ronda", Rows());
        // A new hand appends its cards after the kept ones and empties every status label, which
        // stays shown.
        Script(w, "newhand", "'newhand':[{'Lwyen':'0','Nemra':'1'},{'Lwyen':'2','Nemra':'10'}]");
        Assert.Equal("Sam 9/4 |Ali 7/1 |Lina 2/3 ", Rows());
        Assert.Equal("0_2 1_5 2_7 3_9 0_1 2_10", HandText());
        // A turn for p2 sets the waiting text and applies the turn's fixed scores.
        Turn(w, "p2");
        Assert.Equal("Waiting for Ali", R._textInfoInGame.text);
        Assert.Equal("Sam 8/3 |Ali 5/2 |Lina 1/0 ", Rows());
    }

    [Fact]
    public void MatchEnd()
    {
        string[,] ends = { { "Drawn", "It's a draw!" }, { "Lost", "Defeat! Winner: \n Ali" }, { "Won", "Victory!" } };
        for (int i = 0; i < 3; i++)
        {
            World w = Open("p2");
            // Ending hides the game panel, shows the end panel and sets timeScale to 0; only Lost
            // names the winner.
            w.Push("{'@class':'.Challenge" + ends[i, 0] + "Message','challenge':{'challengeId':'chal000001'},'winnerName':'Ali'}");
            Assert.False(R._gamePanel.gameObject.activeSelf);
            Assert.True(R._endGamePanel.gameObject.activeSelf);
            Assert.Equal(ends[i, 1], R._endGameText.text);
            Assert.Equal(0f, Time.timeScale);
            // A turn message after the end is still applied to the info text.
            Turn(w, "me");
            Assert.Equal("Waiting for Ali", R._textInfoInGame.text);
        }
    }

    // The derba text by count (1, 2, 3), with a winner or "none".
    [Fact]
    public void DerbaTexts()
    {
        World w = Open("p2");
        Script(w, "derba", "'cards':[{'Lwyen':'0','Nemra':'2'}],'winner':'Ali'");
        Assert.Equal("Derba ! Ali : wins", R._specialMoveText.text);
        Script(w, "derba", "'cards':[{'Lwyen':'0','Nemra':'2'},{'Lwyen':'2','Nemra':'2'}],'winner':'none'");
        Assert.Equal("Double derba ! ", R._specialMoveText.text);
        Script(w, "derba", "'cards':[{'Lwyen':'0','Nemra':'2'},{'Lwyen':'2','Nemra':'2'},{'Lwyen':'3','Nemra':'2'}],'winner':'Sam'");
        Assert.Equal("Triple derba ! Sam : wins", R._specialMoveText.text);
        Assert.Equal("0_2 2_2 3_2", Derba());
    }

    [Fact]
    public void OtherChallengeIgnored()
    {
        World w = Open("me");
        // One string of everything a message could change, both panels and timeScale included,
        // taken before and after.
        Func<string> screen = () => string.Join("/", HandText(), Table(), Derba(), Rows(), R._specialMoveText.text, R._textInfoInGame.text,
            R._endGamePanel.gameObject.activeSelf, R._gamePanel.gameObject.activeSelf, Time.timeScale);
        string before = screen();
        string[,] messages = {
            { "dropcard", "'card':{'Lwyen':'0','Nemra':'7'}" }, { "eatcards", "'serie':[{'Lwyen':'3','Nemra':'5'}]" },
            { "derba", "'cards':[{'Lwyen':'0','Nemra':'2'}],'winner':'Ali'" }, { "TR", "'TRList':[{'id':'p2','TR':'ronda'}]" },
            { "TRez", "'TRezList':[{'id':'p2','RT':'ronda'}],'scores':{}" }, { "9a3a", "'winner':'Ali'" },
            { "newhand", "'newhand':[{'Lwyen':'0','Nemra':'1'}]" }, { "lasthand", "'x':0" }, { "Missa", "'winner':'Ali'" },
            { "newtable", "'table':[{'Lwyen':'2','Nemra':'1'}]" } };
        // Every script message kind, then a turn and each end message, all for chal000002.
        for (int i = 0; i < messages.GetLength(0); i++) Script(w, messages[i, 0], messages[i, 1], "chal000002");
        Turn(w, "p2", "", "chal000002");
        foreach (string end in new[] { "Won", "Lost", "Drawn" }) w.Push("{'@class':'.Challenge" + end + "Message','challenge':{'challengeId':'chal000002'},'winnerName':'Ali'}");
        Assert.Equal(before, screen());
    }

    [Fact]
    public void Leave()
    {
        World w = Open("me");
        w.On("ronda_drop_card", "{'error':{'card':'refused'}}");
        // 2_7 matches nothing, so it is a drop; the refusal opens the info panel and the card
        // stays in the hand.
        Tap(w, Hand()[2]);
        Assert.False(R._gamePanel.gameObject.activeSelf);
        Assert.True(R._infoPanel.gameObject.activeSelf);
        Assert.Equal("Something went wrong. Please check your connection and try again.", R._textInfoPanel.text);
        Assert.Equal("0_2 1_5 2_7 3_9", HandText());
        R.PressedBack();
        Assert.True(R._gamePanel.gameObject.activeSelf);
        Assert.False(R._infoPanel.gameObject.activeSelf);
        // A won message for this challenge stops time before leaving.
        w.Push("{'@class':'.ChallengeWonMessage','challenge':{'challengeId':'chal000001'}}");
        R.PressedCloseGame();
        // After one frame the manager is gone, timeScale is back to 1, the loaded challenge is
        // cleared, and the menu signs in again (a second device authentication) onto the welcome
        // panel.
        w.Frame();
        Assert.True(R == null);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal("", GlobalGameManager.instance._loadedChallenge);
        Assert.Equal(2, w.SentAs("DeviceAuthenticationRequest").Count);
        Assert.True(MenusManager.instance._welcomePanel.gameObject.activeSelf);
        Assert.False(MenusManager.instance._titlePanel.gameObject.activeSelf);
        // The running list fills on the frame after that.
        w.Frame();
        Assert.Equal(1, MenusManager.instance._chalStartedListContent.childCount);
    }
}
