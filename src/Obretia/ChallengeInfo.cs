/*
 * Unity component that only holds one challenge's data in public fields.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Obretia
{
	public class ChallengeInfo : MonoBehaviour {

		// Declare
		public string _id;
		public string _state;
		/// <summary>
		/// As a byte, the player limit ranges 0 to 255.
		/// </summary>
		public byte _maxPlayers;
		public List<string> _acceptedNames = new List<string>();
		public string _challengerName;
		public System.DateTime _endDate;
		public string _gameType;
		public string _challengerId;
		public string _nextPlayerId;

	}
}
