// The start: does the engine's part (the scenes, a frame after each command) and lets the console
// be the game service: each request is printed as "> {json}" and the next input line answers it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using GameSparks.Core;
using Obretia;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Runs the game from the console. Scenes are registered, MainScene is loaded and given a frame,
/// and the screen is printed. After that, each input line is one command. Main hands it to Run,
/// advances the engine one frame (longer only after "wait"), and prints what changed. Requests sent
/// through GS share the same input stream as the commands, because the service hook reads its
/// answer from the console. Screen keeps every object's state from its last print and writes only
/// differences, plus one line for the hand of cards. Both Run and Screen find the live manager and
/// its hand through Manager and Hand.
/// </summary>
public static class Program
{
    public static void Main()
    {
        bool quit = false;
        // Lets the loop also end when the game itself asks the application to quit, not only on
        // "quit" or end of input.
        Application.quitting += () => quit = true;
        GS.Service = request => {
            Console.WriteLine("> " + request);
            return Console.ReadLine();
        };
        // Must come before LoadScene, since a scene is built by the builder registered for its
        // name.
        Scenes.Register();
        Screen screen = new Screen();
        SceneManager.LoadScene("MainScene");
        // The first frame lets the freshly loaded scene run its start-up before anything is
        // printed.
        PlayerLoop.RunFrame();
        screen.Print();
        string line;
        while (!quit && (line = Console.ReadLine()) != null)
        {
            // Splitting into at most two parts keeps the rest of the line whole: "set _nameInput
            // Ali B" gives command "set" and argument "_nameInput Ali B", and "push" gets its JSON
            // with spaces intact.
            string[] words = line.Trim().Split(' ', 2);
            if (words[0] == "quit") break;
            float seconds = 0f;
            try
            {
                seconds = Run(words[0], words.Length > 1 ? words[1] : string.Empty);
            }
            catch (Exception e)
            {
                // Methods invoked by reflection wrap their exception in an outer one, so the inner
                // message is printed when there is one.
                Console.WriteLine("! " + (e.InnerException ?? e).Message);
            }
            // Taken before the frame so a scene switch during that frame can be detected.
            string scene = SceneManager.GetActiveScene().name;
            PlayerLoop.RunFrame(seconds);
            // A scene just loaded gets its first frame too, which hands it the answers it asked for.
            if (SceneManager.GetActiveScene().name != scene) PlayerLoop.RunFrame();
            screen.Print();
        }
    }

    // Runs one command; gives the seconds that the frame after it lasts.
    static float Run(string command, string arg)
    {
        switch (command)
        {
            case "press":
                Press(arg.Split(' '));
                break;
            case "tap":
                // The argument is a child index of the hand container, so "tap 0" clicks the first
                // card; with no hand, the resulting exception is printed as an "!" line by Main.
                Click(Hand().GetChild(int.Parse(arg)).GetComponent<Button>());
                break;
            case "pick":
                // Only active rows are found, and they are sorted by sibling index, so "pick 2"
                // means the third row in list order whatever order the search returns.
                List<ChallengeInfo> shown = new List<ChallengeInfo>(Object.FindObjectsOfType<ChallengeInfo>(false));
                shown.Sort((a, b) => a.transform.GetSiblingIndex().CompareTo(b.transform.GetSiblingIndex()));
                Click(shown[int.Parse(arg)].GetComponent<Button>());
                break;
            case "set":
                string[] nameValue = arg.Split(' ', 2);
                // Inactive objects are searched too, and every object with that name is changed,
                // not just the first.
                foreach (GameObject go in Object.FindObjectsOfType<GameObject>(true))
                {
                    if (go.name != nameValue[0]) continue;
                    // A slider value is parsed in the invariant culture, so "0.5" works whatever
                    // the machine's locale; otherwise the text of an input field is set, and a
                    // missing value sets it empty.
                    if (go.GetComponent<Slider>() != null) go.GetComponent<Slider>().value = float.Parse(nameValue[1], CultureInfo.InvariantCulture);
                    else go.GetComponent<InputField>().text = nameValue.Length > 1 ? nameValue[1] : string.Empty;
                }
                break;
            case "push":
                GS.Push(arg);
                break;
            case "wait":
                // Only "wait" lengthens the next frame: "wait 2.5" makes it last 2.5 seconds.
                return float.Parse(arg, CultureInfo.InvariantCulture);
            default:
                Console.WriteLine("! commands: press <method> [int], tap <i>, pick <i>, set <name> <value>, push <json>, wait <seconds>, quit");
                break;
        }
        return 0f;
    }

    /// <summary>
    /// The checks go menu first, then Dos, then Ronda; Ronda's instance is returned even when null,
    /// so callers can get null.
    /// </summary>
    public static MonoBehaviour Manager()
    {
        if (MenusManager.instance != null) return MenusManager.instance;
        if (DosGameManager.instance != null) return DosGameManager.instance;
        return RondaGameManager.instance;
    }

    public static RectTransform Hand()
    {
        // The field is read by name because the managers share no type that declares it; a manager
        // without it yields null, which Screen takes as "no hand".
        FieldInfo f = Manager().GetType().GetField("_handViewContent");
        return f == null ? null : (RectTransform)f.GetValue(Manager());
    }

    // A method that a button is wired to is pressed through that button; others are called.
    static void Press(string[] words)
    {
        // Inactive buttons are included, but Click still refuses one not active in its hierarchy,
        // so a method behind a hidden button reports it disabled instead of being called directly.
        foreach (Button b in Object.FindObjectsOfType<Button>(true))
        {
            if (new List<string>(b.onClick.ListenerNames()).Contains(words[0]))
            {
                Click(b);
                return;
            }
        }
        MonoBehaviour manager = Manager();
        // Found by name alone; with a second word, "press Foo 3" calls Foo(3), so the method's
        // parameters must match what was given.
        manager.GetType().GetMethod(words[0]).Invoke(manager, words.Length > 1 ? new object[] { int.Parse(words[1]) } : null);
    }

    static void Click(Button b)
    {
        if (b.interactable && b.gameObject.activeInHierarchy) b.onClick.Invoke();
        else Console.WriteLine("! " + b.name + " is disabled");
    }
}

// Prints what changed on screen since it last printed.
public class Screen
{
    /// <summary>
    /// Values a property is taken to have before an object is shown; a newly shown object prints
    /// only what differs from these, so a white Text prints its text but not its colour.
    /// </summary>
    static readonly Dictionary<string, string> blank = new Dictionary<string, string> {
        { "text", "\"\"" }, { "color", "white" }, { "sprite", "none" }, { "image", "on" }, { "button", "enabled" }, { "value", "0" } };
    Dictionary<GameObject, Dictionary<string, string>> _last = new Dictionary<GameObject, Dictionary<string, string>>();
    /// <summary>
    /// Last printed scene name and hand line.
    /// </summary>
    string _scene, _hand;

    public void Print()
    {
        if (SceneManager.GetActiveScene().name != _scene)
        {
            _scene = SceneManager.GetActiveScene().name;
            Console.WriteLine("scene " + _scene);
            // Reset so the new scene's hand prints, unless that hand is empty too.
            _hand = string.Empty;
        }
        RectTransform hand = Program.Hand();
        Dictionary<GameObject, Dictionary<string, string>> now = new Dictionary<GameObject, Dictionary<string, string>>();
        foreach (GameObject go in Object.FindObjectsOfType<GameObject>(true))
        {
            // Cards in the hand are summed up in the single hand line instead.
            if (hand != null && go.transform.parent == hand) continue;
            Dictionary<string, string> state = State(go), before;
            now[go] = state;
            _last.TryGetValue(go, out before);
            string label = Label(go);
            // Shown or hidden is said of the object whose parent stayed as it was.
            Transform parent = go.transform.parent;
            // True when the parent is a root, was not seen last time, or kept its shown state;
            // hiding a panel thus prints only the panel hidden, not each child under it.
            bool said = parent == null || !_last.ContainsKey(parent.gameObject) || _last[parent.gameObject].ContainsKey("shown") == parent.gameObject.activeInHierarchy;
            if (!go.activeInHierarchy)
            {
                if (said && before != null && before.ContainsKey("shown")) Console.WriteLine(label + " hidden");
                continue;
            }
            if (before == null || !before.ContainsKey("shown"))
            {
                // A new panel, having nothing else to show, is said to be shown.
                if (said && (before != null || go.GetComponent<Behaviour>() == null)) Console.WriteLine(label + " shown");
                before = blank;
            }
            foreach (KeyValuePair<string, string> prop in state)
            {
                string old;
                if (prop.Key != "shown" && (!before.TryGetValue(prop.Key, out old) || old != prop.Value)) Console.WriteLine(label + " " + prop.Key + " " + prop.Value);
            }
        }
        // Replaced whole, so destroyed objects drop out of the comparison.
        _last = now;
        if (hand == null) return;
        string cards = string.Empty;
        for (int i = 0; i < hand.childCount; i++)
        {
            GameObject card = hand.GetChild(i).gameObject;
            // Each card is its sprite name, marked when not interactable, for example " copas_1
            // alternative/copas_2(disabled)".
            cards += " " + Sprite(card.GetComponent<Image>()) + (card.GetComponent<Button>().interactable ? string.Empty : "(disabled)");
        }
        if (cards != _hand) Console.WriteLine("hand:" + (cards.Length == 0 ? " (empty)" : cards));
        _hand = cards;
    }

    static Dictionary<string, string> State(GameObject go)
    {
        Dictionary<string, string> state = new Dictionary<string, string>();
        // "shown" is a flag whose presence alone matters; its value stays empty.
        if (go.activeInHierarchy) state["shown"] = string.Empty;
        Text text = go.GetComponent<Text>();
        Image image = go.GetComponent<Image>();
        if (text != null)
        {
            state["text"] = "\"" + (text.text ?? string.Empty).Replace("\n", "\\n") + "\"";
            state["color"] = Name(text.color);
        }
        if (image != null)
        {
            state["sprite"] = Sprite(image);
            state["image"] = image.enabled ? "on" : "off";
            // An image's colour overwrites a text's colour on the same object.
            state["color"] = Name(image.color);
        }
        if (go.GetComponent<Button>() != null) state["button"] = go.GetComponent<Button>().interactable ? "enabled" : "disabled";
        if (go.GetComponent<Slider>() != null) state["value"] = go.GetComponent<Slider>().value.ToString(CultureInfo.InvariantCulture);
        // An input field's text replaces a Text's and is not escaped.
        if (go.GetComponent<InputField>() != null) state["text"] = "\"" + go.GetComponent<InputField>().text + "\"";
        return state;
    }

    // A copy is named by its place in its list, its children after it.
    static string Label(GameObject go)
    {
        Transform parent = go.transform.parent;
        if (parent == null) return go.name;
        // A copy under "_chalListContent" at index 2 is "_chalListContent[2]", and its child
        // "text" is "_chalListContent[2].text"; other objects use their own name.
        if (go.name.EndsWith("(Clone)")) return parent.name + "[" + go.transform.GetSiblingIndex() + "]";
        string label = Label(parent.gameObject);
        return label.EndsWith("]") ? label + "." + go.name : go.name;
    }

    // A sprite of the alternative pack carries that deck's name: "alternative/copas_1".
    static string Sprite(Image image)
    {
        if (image.sprite == null) return "none";
        Sprite alternative = Scenes._alternativeDeck.GetSprite(image.sprite.name);
        // A sprite counts as the alternative pack's only when the deck returns that very object
        // for its name; a same-named standard sprite keeps the bare name.
        return ReferenceEquals(image.sprite, alternative) ? Scenes._alternativeDeck.name + "/" + image.sprite.name : image.sprite.name;
    }

    static string Name(Color c)
    {
        if (c.Equals(Color.white)) return "white";
        if (c.Equals(Color.black)) return "black";
        if (c.Equals(Color.red)) return "red";
        if (c.Equals(Color.green)) return "green";
        if (c.Equals(Color.yellow)) return "yellow";
        // Only exact matches get a name; any other colour prints its component values.
        return c.ToString();
    }
}
