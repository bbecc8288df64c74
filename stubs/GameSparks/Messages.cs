// Replacement of the online game service's client library: messages the service pushes (through
// GS.Push), each handed to the static Listener of its type.
using System;
using GameSparks.Api.Responses;
using GameSparks.Core;

namespace GameSparks.Api.Messages
{
    /// <summary>Common part of the challenge messages: the "challenge" object.</summary>
    public abstract class ChallengeMessage : GSTypedResponse
    {
        protected ChallengeMessage(GSData data) : base(data) { }

        /// <summary>"challenge"; null when absent.</summary>
        public ChallengeInstancesResponse._Challenge Challenge
        {
            get
            {
                GSData challenge = BaseData.GetGSData("challenge");
                return challenge == null ? null : new ChallengeInstancesResponse._Challenge(challenge);
            }
        }
    }

    public class ChallengeTurnTakenMessage : ChallengeMessage
    {
        public static Action<ChallengeTurnTakenMessage> Listener;

        internal ChallengeTurnTakenMessage(GSData data) : base(data) { }
    }

    public class ChallengeWonMessage : ChallengeMessage
    {
        public static Action<ChallengeWonMessage> Listener;

        internal ChallengeWonMessage(GSData data) : base(data) { }
    }

    public class ChallengeLostMessage : ChallengeMessage
    {
        public static Action<ChallengeLostMessage> Listener;

        internal ChallengeLostMessage(GSData data) : base(data) { }

        public string WinnerName => BaseData.GetString("winnerName");
    }

    public class ChallengeDrawnMessage : ChallengeMessage
    {
        public static Action<ChallengeDrawnMessage> Listener;

        internal ChallengeDrawnMessage(GSData data) : base(data) { }
    }

    public class ScriptMessage : GSTypedResponse
    {
        public static Action<ScriptMessage> Listener;

        internal ScriptMessage(GSData data) : base(data) { }

        public string ExtCode => BaseData.GetString("extCode");
    }
}
