/*
 * Handles a player's attempt to play one card in a Ronda match from the Unity scene. Play checks
 * the card's two string fields, the shared turn flag in RondaGameManager and the connection
 * status. It then picks one GameSparks event key and sends a LogEventRequest tagged with the
 * loaded challenge id. The response callback either shows the localized error panel or removes
 * this card's GameObject from the manager's hand list and destroys it. The hand therefore only
 * shrinks after the server accepts the play.
 */
using GameSparks.Api.Requests;
using GameSparks.Core;
using SmartLocalization;
using UnityEngine;
using ArabicSupport;

namespace Obretia
{
    public class RondaCard : MonoBehaviour
    {
       /// <summary>
       /// Sent as the "l" event attribute with every play; Play does nothing while it is null or
       /// empty.
       /// </summary>
       public string _l;
       /// <summary>
       /// Sent as the "n" attribute; it is also compared with the manager's _lastPlayedCardN and
       /// passed to CanIEat to choose the event key.
       /// </summary>
       public string _n;


        /// <summary>
        /// At most one request is sent per call, and the branches are tried in order. A card
        /// matching the last played card is reported as ronda_derba even when CanIEat would also
        /// allow eating.
        /// </summary>
        public void Play()
        {

            // Invalid card
            if (string.IsNullOrEmpty(_n) || string.IsNullOrEmpty(_l))
            {
                return;
            }
            // Verify its my turn
            if (RondaGameManager.instance._myTurn == false)
            {
                RondaGameManager.instance._textInfoInGame.text = string.Empty;
                RondaGameManager.instance._textInfoInGame.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("notyourturn"));
                // Only the in-game text changes here; _myTurn is left as it is and nothing is
                // sent.
                return;
            }
            // Check connection status
            if (RondaGameManager.instance.CheckConnectionStatus() == false)
            {
                // Returning before _myTurn is cleared leaves the player able to try again once the
                // connection check passes.
                return;
            }

            // This player needs to wait for someone else to play
            RondaGameManager.instance._myTurn = false;


            // Check if it same card - a derba
            // Same value - a derba
            if (string.Equals(_n, RondaGameManager.instance._lastPlayedCardN) == true)
            {
                // The static string.Equals compares ordinally and returns false when
                // _lastPlayedCardN is null, so a play with no previous card never takes this
                // branch.
                new LogEventRequest().SetEventAttribute("chal_id", GlobalGameManager.instance._loadedChallenge).SetEventKey("ronda_derba").SetEventAttribute("l", _l).SetEventAttribute("n", _n).Send((response) =>
                {
                    // On failure the game panel is hidden and the localized error text is shown in
                    // the info panel; the card stays in the hand and _myTurn stays false.
                    if (response.HasErrors)
                    {
                        RondaGameManager.instance._gamePanel.gameObject.SetActive(false);
                        RondaGameManager.instance._textInfoPanel.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("error"));
                        RondaGameManager.instance._infoPanel.gameObject.SetActive(true);
                    }
                    else
                    {
                        // The card is removed from _cardsInHand before Destroy, so the manager's
                        // list does not keep a reference to the destroyed object.
                        RondaGameManager.instance._cardsInHand.Remove(this.gameObject);
                        Destroy(this.gameObject);
                    }
                });
            }
            // Check if there is a derba waiting for someone to play
            else if (RondaGameManager.instance._derbaCards.Count > 0)
            {

                // Any pending entry in _derbaCards sends the same ronda_derba event as a value
                // match, whatever _n is.
                new LogEventRequest().SetEventAttribute("chal_id", GlobalGameManager.instance._loadedChallenge).SetEventKey("ronda_derba").SetEventAttribute("l", _l).SetEventAttribute("n", _n).Send((response) =>
                {
                    if (response.HasErrors)
                    {
                        RondaGameManager.instance._gamePanel.gameObject.SetActive(false);
                        RondaGameManager.instance._textInfoPanel.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("error"));
                        RondaGameManager.instance._infoPanel.gameObject.SetActive(true);
                    }
                    else
                    {
                        RondaGameManager.instance._cardsInHand.Remove(this.gameObject);
                        Destroy(this.gameObject);
                    }
                });
            }
            // Check if there is a option to eat
            else if(RondaGameManager.instance.CanIEat(_n) == true)
            {

                // Reached only when neither derba case applies and CanIEat accepts _n; the server
                // gets ronda_eat_cards.
                new LogEventRequest().SetEventAttribute("chal_id", GlobalGameManager.instance._loadedChallenge).SetEventKey("ronda_eat_cards").SetEventAttribute("l", _l).SetEventAttribute("n", _n).Send((response) =>
                {
                    if (response.HasErrors)
                    {
                        RondaGameManager.instance._gamePanel.gameObject.SetActive(false);
                        RondaGameManager.instance._textInfoPanel.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("error"));
                        RondaGameManager.instance._infoPanel.gameObject.SetActive(true);
                    }
                    else
                    {
                        RondaGameManager.instance._cardsInHand.Remove(this.gameObject);
                        Destroy(this.gameObject);
                    }
                });
                
            }
            else
            {
                // Fallback when nothing else applies: the card is reported as ronda_drop_card.
                new LogEventRequest().SetEventAttribute("chal_id", GlobalGameManager.instance._loadedChallenge).SetEventKey("ronda_drop_card").SetEventAttribute("l", _l).SetEventAttribute("n", _n).Send((response) =>
                {
                    if (response.HasErrors)
                    {
                        RondaGameManager.instance._gamePanel.gameObject.SetActive(false);
                        RondaGameManager.instance._textInfoPanel.text = ArabicFixer.Fix(LanguageManager.Instance.GetTextValue("error"));
                        RondaGameManager.instance._infoPanel.gameObject.SetActive(true);
                    }
                    else
                    {
                        // As in the other branches, the hand list and the scene change only in
                        // this success path.
                        RondaGameManager.instance._cardsInHand.Remove(this.gameObject);
                        Destroy(this.gameObject);
                    }
                });
            }
        }
    }
}
