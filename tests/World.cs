// The tests' world: the start's scenes, frames run by hand, and a service that records each request
// and answers from the JSON that the test gave for its event key or request class.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json.Nodes;
using GameSparks.Core;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class World
{
    public readonly List<JsonObject> Sent = new List<JsonObject>();
    readonly Dictionary<string, string> answers = new Dictionary<string, string>();

    public World(string culture = "en-US")
    {
        PlayerLoop.Reset();
        CultureInfo.CurrentUICulture = new CultureInfo(culture);
        Scenes.Register();
        GS.Service = request => {
            JsonObject json = JsonNode.Parse(request).AsObject();
            Sent.Add(json);
            string answer;
            return answers.TryGetValue(Key(json), out answer) ? answer : "{}";
        };
        SceneManager.LoadScene("MainScene");
        Frame();
    }

    // JSON written with single quotes, for short literals in the tests.
    public static string J(string text)
    {
        return text.Replace('\'', '"');
    }

    static string Key(JsonObject request)
    {
        return request.ContainsKey("eventKey") ? (string)request["eventKey"] : ((string)request["@class"]).TrimStart('.');
    }

    // The answer to the requests with this event key or request class.
    public World On(string key, string answer)
    {
        answers[key] = J(answer);
        return this;
    }

    public void Frame(float seconds = 0f)
    {
        PlayerLoop.RunFrame(seconds);
    }

    public void Push(string message)
    {
        GS.Push(J(message));
        Frame();
    }

    // The requests sent with this event key or request class.
    public List<JsonObject> SentAs(string key)
    {
        return Sent.FindAll(r => Key(r) == key);
    }

    public JsonObject Last(string key)
    {
        List<JsonObject> sent = SentAs(key);
        Assert.NotEmpty(sent);
        return sent[sent.Count - 1];
    }

    public const string Challenge = "{'challengeId':'chal000001','shortCode':'dos','state':'RUNNING','endDate':'2026-12-20T10:00:00Z','nextPlayer':'me','scriptData':{'maxP':2},'challenger':{'id':'p2','name':'Ali'},'accepted':[{'id':'p2','name':'Ali'},{'id':'me','name':'Sam'}]}";

    // Signs in as "me" (Sam), English, with one running Dos challenge listed.
    public World SignIn(string scriptData = "'version':'0.25','lg':'en','notifs':false,'stdDeck':true")
    {
        On("DeviceAuthenticationRequest", "{'displayName':'Sam','scriptData':{" + scriptData + ",'prefs':{'_id':'me','showCity':1,'showCountry':0,'canResetName':true}}}");
        On("ListChallengeRequest", "{'challengeInstances':[" + Challenge + "]}");
        Obretia.MenusManager.instance.PressedLogin();
        Frame();
        return this;
    }

    // Signs in, then opens the game scene with challenge chal000001, answering its load with this script data.
    public World OpenGame(string scene, string loadKey, string scriptData)
    {
        SignIn();
        On(loadKey, "{'scriptData':" + scriptData + "}");
        Obretia.GlobalGameManager.instance._loadedChallenge = "chal000001";
        SceneManager.LoadScene(scene);
        Frame();
        Frame();
        return this;
    }
}
