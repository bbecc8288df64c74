// The start's scenes: what the engine's editor would hold for MainScene, DosGameScene and
// RondaGameScene. Every public UI field of a manager gets its own object, named after the field.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Obretia;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.U2D;
using UnityEngine.UI;

/// <summary>
/// Builds each scene's object tree in code and wires it. Register names the two shared decks and
/// gives SceneManager one builder per scene, which runs when that scene loads. Each builder creates
/// its manager and calls Fill to make one object per public UI field by reflection. It then sets
/// the visibility, parents, listeners and prefabs that scene needs. Make, Child and Prefab create
/// the objects, and ShowGame sets the game scenes' starting visibility.
/// </summary>
public static class Scenes
{
    // The two card decks, assets shared by every scene: the standard one and the alternative pack.
    public static readonly SpriteAtlas _standardDeck = new SpriteAtlas(), _alternativeDeck = new SpriteAtlas();

    // The menu's buttons and the MenusManager method that each one's onClick calls.
    static readonly string[,] menuButtons = {
        { "_playChalButton", "LoadChallenge" }, { "_prevPageStartedButt", "PressedPrevStartedChalsPage" },
        { "_nextPageStartedButt", "PressedNextStartedChalsPage" }, { "_createChalButton", "PressedCreateChallenge" },
        { "_removeChalButton", "PressedRemoveChal" }, { "_joinButton", "PressedJoinChallenge" },
        { "_prevPageButt", "PressedPrevAvailableChalsPage" }, { "_nextPageButt", "PressedNextAvailableChalsPage" },
        { "_playerInfoButton", "PressedDisplayPlayerInfoFindChal" }, { "_reqNewNameButton", "PressedReqNewName" },
        { "_typeBotButt", "PressedBotMatchType" }, { "_NumBotButt", "PressedNumBots" },
        { "_watchAdButt", "WatchVideoAd" }, { "_changeDeckButt", "changeDeck" } };

    public static void Register()
    {
        // Screen prints the alternative name as a sprite prefix, as in "alternative/copas_1".
        _standardDeck.name = "standard";
        _alternativeDeck.name = "alternative";
        SceneManager.AddScene("MainScene", BuildMain);
        SceneManager.AddScene("DosGameScene", BuildDos);
        SceneManager.AddScene("RondaGameScene", BuildRonda);
    }

    static void BuildMain()
    {
        GlobalGameManager global = new GameObject("GlobalGameManager").AddComponent<GlobalGameManager>();
        global._languagesCodesList = new List<string> { "en", "fr", "ar" };
        global._decks = new List<SpriteAtlas> { _standardDeck, _alternativeDeck };
        MenusManager menus = new GameObject("MenusManager").AddComponent<MenusManager>();
        Fill(menus, name => 3);
        menus._dalmenixPack = _alternativeDeck;
        // Made visible here because Make hides every object whose name ends in "Panel".
        menus._titlePanel.gameObject.SetActive(true);
        menus._changeDeckButt.gameObject.SetActive(false);
        foreach (Image img in menus._rewardImg) img.gameObject.SetActive(false);
        // Re-parented so these show and hide with their panel, and Screen reports only the panel.
        menus._dispNameText.transform.SetParent(menus._displayNamePanel);
        new GameObject("_nameInput").AddComponent<InputField>().transform.SetParent(menus._displayNamePanel);
        menus._chalStartedListContent.SetParent(menus._welcomePanel);
        menus._chalListContent.SetParent(menus._createChallengesPanel);
        menus._chalFindListContent.SetParent(menus._findChallengesPanel);
        // The Button goes before ChallengeInfo in the list only because Prefab's order matters for
        // card types; the "text" child makes a copy's label "...[i].text".
        menus._chalButtonPrefab = Prefab("_chalButtonPrefab", typeof(Button), typeof(ChallengeInfo));
        new GameObject("text").AddComponent<Text>().transform.SetParent(menus._chalButtonPrefab.transform);
        // The slider's value is ignored; the manager reads it itself.
        menus._endtimeSlide.onValueChanged.AddListener(v => menus.ValueEndTimeSlideChanged());
        menus._maxPSlider.onValueChanged.AddListener(v => menus.ValueMaxPSlideChanged());
        for (int i = 0; i < menuButtons.GetLength(0); i++)
        {
            Button b = (Button)typeof(MenusManager).GetField(menuButtons[i, 0]).GetValue(menus);
            b.onClick.AddListener((UnityAction)Delegate.CreateDelegate(typeof(UnityAction), menus, menuButtons[i, 1]));
        }
    }

    static void BuildDos()
    {
        DosGameManager dos = new GameObject("DosGameManager").AddComponent<DosGameManager>();
        Fill(dos, name => 4);
        ShowGame(dos._gamePanel, dos._playersNames, dos._playersScores, dos._playersOnlineImgs);
        // Named with an index so each of the four prints under its own label.
        for (int i = 0; i < 4; i++) Child<Image>(dos._colorSelectPanel, "_colorSelectPanel[" + i + "]");
        dos._dosCardPrefab = Prefab("_dosCardPrefab", typeof(Image), typeof(Button), typeof(Card));
    }

    static void BuildRonda()
    {
        RondaGameManager ronda = new GameObject("RondaGameManager").AddComponent<RondaGameManager>();
        // Twelve table slots; every other list gets four rows.
        Fill(ronda, name => name == "_tablaSlots" ? 12 : 4);
        ShowGame(ronda._gamePanel, ronda._playersNames, ronda._playersScores, ronda._playersOnlineImgs);
        foreach (Text label in ronda._playersRTLabels) label.gameObject.SetActive(false);
        foreach (Image slot in ronda._tablaSlots)
        {
            slot.gameObject.AddComponent<RondaSlot>();
            // Disabled images show an empty slot; likewise the three derba images below.
            slot.enabled = false;
        }
        for (int i = 0; i < 3; i++) Child<Image>(ronda._derbaObj, "_derbaObj[" + i + "]").enabled = false;
        ronda._rondaCardPrefab = Prefab("_rondaCardPrefab", typeof(Image), typeof(Button), typeof(RondaCard));
    }

    // Every public UI field gets an object named after it: panels start hidden, a button's child 0
    // is its Text, a list gets rows(field name) rows.
    static void Fill(MonoBehaviour manager, Func<string, int> rows)
    {
        // Only public instance fields are filled; a List<Text> or List<Image> must already hold a
        // list, since rows are added to it. "_playersNames" with 4 rows gives _playersNames[0] to
        // _playersNames[3].
        foreach (FieldInfo f in manager.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            if (f.Name == "_latestActivePanel") continue;
            if (f.FieldType == typeof(List<Text>) || f.FieldType == typeof(List<Image>))
            {
                IList list = (IList)f.GetValue(manager);
                for (int i = 0; i < rows(f.Name); i++) list.Add(Make(f.Name + "[" + i + "]", f.FieldType.GetGenericArguments()[0]));
            }
            else if (f.FieldType == typeof(RectTransform) || typeof(Behaviour).IsAssignableFrom(f.FieldType))
            {
                f.SetValue(manager, Make(f.Name, f.FieldType));
            }
        }
    }

    static Component Make(string name, Type type)
    {
        GameObject go = new GameObject(name);
        if (type == typeof(RectTransform))
        {
            // "_gamePanel" starts inactive; other RectTransform objects start active.
            go.SetActive(!name.EndsWith("Panel"));
            return go.transform;
        }
        // The Text child is named "<name>.text".
        if (type == typeof(Button)) Child<Text>(go.transform, name + ".text");
        return go.AddComponent(type);
    }

    static T Child<T>(Transform parent, string name) where T : Component, new()
    {
        T c = new GameObject(name).AddComponent<T>();
        c.transform.SetParent(parent);
        return c;
    }

    // The game panel shows; of the player rows only the local player's row 0 does.
    static void ShowGame(RectTransform gamePanel, params IList[] rows)
    {
        gamePanel.gameObject.SetActive(true);
        foreach (IList list in rows)
        {
            // Row 0 is kept as it is; rows 1 and up are hidden.
            for (int i = 1; i < list.Count; i++) ((Component)list[i]).gameObject.SetActive(false);
        }
    }

    // A prefab is an asset: kept hidden, only its copies show. A card's Button plays the card.
    static GameObject Prefab(string name, params Type[] components)
    {
        GameObject go = new GameObject(name);
        // Inactive, so Screen never reports it as shown.
        go.SetActive(false);
        foreach (Type t in components)
        {
            Component c = go.AddComponent(t);
            // Button must come before Card or RondaCard in the list, since it is looked up when
            // the card component is added.
            if (t == typeof(Card) || t == typeof(RondaCard)) go.GetComponent<Button>().onClick.AddListener((UnityAction)Delegate.CreateDelegate(typeof(UnityAction), c, "Play"));
        }
        return go;
    }
}
