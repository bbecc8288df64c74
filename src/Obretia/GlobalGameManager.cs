/*
 * Keeps one manager object alive across scene loads to hold player session state and settings. At
 * startup it sets the localization language from the device language and initializes mobile ads.
 * It also stores the Firebase messaging token whenever one arrives. Copies created when a scene
 * reloads destroy themselves in Awake, so the first instance keeps its state.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using SmartLocalization;
using GoogleMobileAds.Api;
using UnityEngine.U2D;

namespace Obretia
{
    public class GlobalGameManager : MonoBehaviour
    {

        /// <summary>
        /// Set by the first Awake to run; other scripts reach the shared state through it.
        /// </summary>
        public static GlobalGameManager instance = null;
        public string _loadedChallenge = "";
        public string _myId;
        public string _myDispName;
        public string _firebaseToken = "";
        public bool _showCity = false;
        public bool _showCountry = false;
        public bool _showNotifs = false;
        public bool _canResetName = false;
        public bool _backFromGame = false;
        public int _curLg = 0;
        public bool _deckUnlocked;
        public List<string> _languagesCodesList = new List<string>();
        public bool _useStandardDeck = true;
        public List<SpriteAtlas> _decks = new List<SpriteAtlas>();

        void Awake()
        {
            if (instance == null)
            {

                if (UnityEngine.Application.systemLanguage == SystemLanguage.French)
                {
                    // Device language picks the list index: French 1, Arabic 2, anything else
                    // stays 0.
                    _curLg = 1;
                }
                else if (UnityEngine.Application.systemLanguage == SystemLanguage.Arabic)
                {
                    _curLg = 2;
                }

                instance = this;
                DontDestroyOnLoad(gameObject);
                SmartLocalization.LanguageManager.SetDontDestroyOnLoad();
                // _languagesCodesList needs an entry at index _curLg or this throws: French needs
                // at least two codes, Arabic three.
                LanguageManager.Instance.ChangeLanguage(_languagesCodesList[_curLg]);

                string APP_ID = "YOUR_ADMOB_APP_ID";

                MobileAds.Initialize(APP_ID);

            }
            else
            {
                Destroy(gameObject);
            }
        }

        public void Start()
        {
            // Subscribing here and unsubscribing in OnDestroy ties the handler to this object's
            // lifetime.
            Firebase.Messaging.FirebaseMessaging.TokenReceived += OnTokenReceived;
        }

        public void OnTokenReceived(object sender, Firebase.Messaging.TokenReceivedEventArgs token)
        {
            // Overwrites any earlier value, so the field holds the most recent token received.
            _firebaseToken = token.Token;
        }

        private void OnDestroy()
        {
            Firebase.Messaging.FirebaseMessaging.TokenReceived -= OnTokenReceived;
        }
    }
}
