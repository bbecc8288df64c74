// Replacement of the online game service's client library: typed views of the service's answers.
using System;
using System.Collections.Generic;
using System.Globalization;
using GameSparks.Core;

namespace GameSparks.Api.Responses
{
    /// <summary>Common part of all answers (and pushed messages): the whole JSON object and its error.</summary>
    public abstract class GSTypedResponse
    {
        protected GSTypedResponse(GSData data)
        {
            BaseData = data;
        }

        /// <summary>The whole answer.</summary>
        public GSData BaseData { get; private set; }

        /// <summary>True when the answer holds an "error" key.</summary>
        public bool HasErrors => BaseData.ContainsKey("error");

        /// <summary>The "error" object; null when there is none.</summary>
        public GSData Errors => BaseData.GetGSData("error");

        /// <summary>The "scriptData" object; null when absent.</summary>
        public GSData ScriptData => BaseData.GetGSData("scriptData");

        /// <summary>The objects of the list under key, each made into a T; empty when absent.</summary>
        internal static List<T> ListOf<T>(GSData data, string key, Func<GSData, T> make)
        {
            List<T> list = new List<T>();
            List<GSData> items = data.GetGSDataList(key);
            if (items != null)
            {
                foreach (GSData item in items)
                {
                    list.Add(make(item));
                }
            }
            return list;
        }
    }

    /// <summary>Answers that list challenges. Its nested types are reached through the derived
    /// names too, e.g. ListChallengeResponse._Challenge._PlayerDetail.</summary>
    public abstract class ChallengeInstancesResponse : GSTypedResponse
    {
        protected ChallengeInstancesResponse(GSData data) : base(data) { }

        /// <summary>The "challengeInstances" list; empty when absent.</summary>
        public List<_Challenge> ChallengeInstances => ListOf(BaseData, "challengeInstances", d => new _Challenge(d));

        /// <summary>One challenge: {challengeId, nextPlayer, scriptData, shortCode, state, endDate,
        /// challenger {id, name}, accepted [{id, name}]}.</summary>
        public class _Challenge
        {
            private readonly GSData _data;

            internal _Challenge(GSData data)
            {
                _data = data;
            }

            public string ChallengeId => _data.GetString("challengeId");
            public string NextPlayer => _data.GetString("nextPlayer");
            public GSData ScriptData => _data.GetGSData("scriptData");
            public string ShortCode => _data.GetString("shortCode");
            public string State => _data.GetString("state");

            /// <summary>"endDate" (ISO 8601) in UTC; null when absent or not a date.</summary>
            public DateTime? EndDate
            {
                get
                {
                    string text = _data.GetString("endDate");
                    DateTime date;
                    if (text != null && DateTime.TryParse(text, CultureInfo.InvariantCulture,
                            DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out date))
                    {
                        return date;
                    }
                    return null;
                }
            }

            /// <summary>"challenger"; null when absent.</summary>
            public _PlayerDetail Challenger
            {
                get
                {
                    GSData player = _data.GetGSData("challenger");
                    return player == null ? null : new _PlayerDetail(player);
                }
            }

            /// <summary>"accepted"; empty when absent.</summary>
            public List<_PlayerDetail> Accepted => ListOf(_data, "accepted", d => new _PlayerDetail(d));

            public class _PlayerDetail
            {
                private readonly GSData _data;

                internal _PlayerDetail(GSData data)
                {
                    _data = data;
                }

                public string Id => _data.GetString("id");
                public string Name => _data.GetString("name");
            }
        }
    }

    public class LogEventResponse : GSTypedResponse
    {
        internal LogEventResponse(GSData data) : base(data) { }
    }

    public class AuthenticationResponse : GSTypedResponse
    {
        internal AuthenticationResponse(GSData data) : base(data) { }

        public string DisplayName => BaseData.GetString("displayName");
    }

    public class LeaderboardDataResponse : GSTypedResponse
    {
        internal LeaderboardDataResponse(GSData data) : base(data) { }

        /// <summary>The rows of "data"; empty when absent.</summary>
        public List<_LeaderboardData> Data => ListOf(BaseData, "data", d => new _LeaderboardData(d));

        public class _LeaderboardData
        {
            private readonly GSData _data;

            internal _LeaderboardData(GSData data)
            {
                _data = data;
            }

            public string UserId => _data.GetString("userId");
            public string UserName => _data.GetString("userName");

            /// <summary>All the row's values as plain .NET values (string, long or double, bool, ...).</summary>
            public IDictionary<string, object> JSONData => (IDictionary<string, object>)GSData.ToPlain(_data.Object);
        }
    }

    public class GetLeaderboardEntriesResponse : GSTypedResponse
    {
        internal GetLeaderboardEntriesResponse(GSData data) : base(data) { }
    }

    public class ListChallengeResponse : ChallengeInstancesResponse
    {
        internal ListChallengeResponse(GSData data) : base(data) { }
    }

    public class FindChallengeResponse : ChallengeInstancesResponse
    {
        internal FindChallengeResponse(GSData data) : base(data) { }
    }

    public class CreateChallengeResponse : GSTypedResponse
    {
        internal CreateChallengeResponse(GSData data) : base(data) { }

        public string ChallengeInstanceId => BaseData.GetString("challengeInstanceId");
    }

    public class WithdrawChallengeResponse : GSTypedResponse
    {
        internal WithdrawChallengeResponse(GSData data) : base(data) { }
    }

    public class JoinChallengeResponse : GSTypedResponse
    {
        internal JoinChallengeResponse(GSData data) : base(data) { }
    }
}
