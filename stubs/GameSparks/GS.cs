// Replacement of the online game service's client library. The service itself is a stand-in:
// a hook (request JSON in, answer JSON out) set by the start and the tests.
using System;
using System.Collections.Generic;
using UnityEngine;
using GameSparks.Api.Messages;

namespace GameSparks.Core
{
    public static class GS
    {
        /// <summary>The stand-in service: takes a request's JSON and returns the answer's JSON.</summary>
        public static Func<string, string> Service;

        public static bool Available => Service != null;

        /// <summary>Drops the service hook; later requests answer with a timeout error.</summary>
        public static void ShutDown()
        {
            Service = null;
        }

        /// <summary>
        /// A message pushed by the service: its "@class" names the message type whose static
        /// Listener gets it. Messages of an unknown class, or with no listener, are dropped.
        /// </summary>
        public static void Push(string json)
        {
            GSData data = GSData.Parse(json);
            switch (data.GetString("@class"))
            {
                case ".ChallengeTurnTakenMessage":
                    Raise(ChallengeTurnTakenMessage.Listener, new ChallengeTurnTakenMessage(data));
                    break;
                case ".ChallengeWonMessage":
                    Raise(ChallengeWonMessage.Listener, new ChallengeWonMessage(data));
                    break;
                case ".ChallengeLostMessage":
                    Raise(ChallengeLostMessage.Listener, new ChallengeLostMessage(data));
                    break;
                case ".ChallengeDrawnMessage":
                    Raise(ChallengeDrawnMessage.Listener, new ChallengeDrawnMessage(data));
                    break;
                case ".ScriptMessage":
                    Raise(ScriptMessage.Listener, new ScriptMessage(data));
                    break;
            }
        }

        // Answers reach their callbacks from the engine's loop on the next frame, as they would
        // from the network: never inside the code that sent the request.
        static Dispatcher _dispatcher;

        internal static void Deliver(Action callback)
        {
            if (_dispatcher == null)
            {
                GameObject go = new GameObject("GameSparks");
                UnityEngine.Object.DontDestroyOnLoad(go);
                _dispatcher = go.AddComponent<Dispatcher>();
            }
            _dispatcher._answers.Enqueue(callback);
        }

        class Dispatcher : MonoBehaviour
        {
            internal readonly Queue<Action> _answers = new Queue<Action>();

            void Update()
            {
                while (_answers.Count > 0)
                {
                    _answers.Dequeue()();
                }
            }
        }

        private static void Raise<T>(Action<T> listener, T message)
        {
            if (listener != null)
            {
                listener(message);
            }
        }
    }
}
