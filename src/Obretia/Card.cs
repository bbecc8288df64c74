using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using ArabicSupport;
using SmartLocalization;

// Script is used to play a card with logic

namespace Obretia
{
	/// <summary>
	/// Play checks, in order, that both fields are set, that it is this player's turn, that the
	/// card matches, and that the connection is up. A card missing either field does nothing.
	/// </summary>
	public class Card : MonoBehaviour {

		// Declare
		public string _l; // color
		/// <summary>
		/// Numbers are compared as text: "1" is an ace, "2" a dos and "7" a seven.
		/// </summary>
		public string _n; // number

		// Function is called when card is played
		public void Play()
		{

			// Check if the card has color and number
			if (!string.IsNullOrEmpty(_n) && !string.IsNullOrEmpty(_l)) {

				// Check if it player's turn
				if (DosGameManager.instance._myTurn == true) {

					// Check if the card is playable
					if (_l == DosGameManager.instance._playColor || _n == DosGameManager.instance._topCardN) {

						// Check internet connection
						if (DosGameManager.instance.CheckConnectionStatus () == true) {

							// Ace or Dos
							if (DosGameManager.instance._aceFactor > 0) {

								// Card is not ace
								if (_n != "1") {

									// The turn ends before the request is sent, so further taps
									// are refused while it is pending.
									DosGameManager.instance._myTurn = false;

									// Set data
									LogEventRequest requestDraw = new LogEventRequest ();
									requestDraw.SetEventAttribute ("chal_id", GlobalGameManager.instance._loadedChallenge);
									requestDraw.SetEventKey ("ace_combo");
									requestDraw.Send ((response) => {

										// Check bug
										if (response.HasErrors) {

										// Turn on info panel
										DosGameManager.instance._gamePanel.gameObject.SetActive (false);
										DosGameManager.instance._textInfoPanel.text = ArabicFixer.Fix (LanguageManager.Instance.GetTextValue ("error"));
										DosGameManager.instance._infoPanel.gameObject.SetActive (true);

									} else {

											// It is not this player's turn
											DosGameManager.instance._myTurn = false;

									}
									});
									// While aces stack, a non-ace is never played and stays in
									// hand. An ace falls through to the normal play below.
									return;

									}

								} else if (DosGameManager.instance._dosFactor > 0) {

									// This is checked only when no ace stack is pending. A non-two
									// here sends dos_combo instead of the card.
									if (_n != "2") {

									// As with aces, the turn ends before the request is sent.
									DosGameManager.instance._myTurn = false;

									// Set data
									LogEventRequest requestDraw = new LogEventRequest ();
									requestDraw.SetEventAttribute ("chal_id", GlobalGameManager.instance._loadedChallenge);
									requestDraw.SetEventKey ("dos_combo");
									requestDraw.Send ((response) => {

										// Check bug
										if (response.HasErrors) {

										// Turn on info panel
										DosGameManager.instance._gamePanel.gameObject.SetActive (false);
										DosGameManager.instance._textInfoPanel.text = ArabicFixer.Fix (LanguageManager.Instance.GetTextValue ("error"));
										DosGameManager.instance._infoPanel.gameObject.SetActive (true);

									} else {

											// Check if winner
											if (response.ScriptData.ContainsKey ("end")) {

												// There is a winner
												return;

											} else {

												// It is not this player's turn
												DosGameManager.instance._myTurn = false;

												// Get data
												List<GSData> dataCard = response.ScriptData.GetGSDataList ("newCards");

												// Loop data
												foreach (GSData data in dataCard) {

													// Get card data
													GameObject newInHand = Instantiate (DosGameManager.instance._dosCardPrefab);
													Card card = newInHand.GetComponent<Card> ();
													card._l = data.GetString ("Lwyen");
													card._n = data.GetString ("Nemra");
													// Sprite names are colour, underscore, number, so
													// "x" and "5" give "x_5".
													string cardName = card._l + "_" + card._n;
													newInHand.GetComponent<Image> ().sprite = DosGameManager.instance._cardsAtlas.GetSprite (cardName);

													// New card added to hand
													newInHand.transform.SetParent (DosGameManager.instance._handViewContent.transform, false);
													newInHand.SetActive (true);

													// Add to list
													DosGameManager.instance._cardsInHand.Add (newInHand);

												}

											}

									}
								}) ;
									return;

								}
							}

							// A choice must be made for QATT
							if (_n == "7") {

								// Turn off buttons in hand
								foreach (GameObject child in DosGameManager.instance._cardsInHand) {
									// Hand buttons are disabled while the colour panel is open, so
									// no other card can be played. The turn is not ended here.
									child.GetComponent<Button> ().interactable = false;
								}

								// Show color selection for QATT
								DosGameManager.instance._colorSelectPanel.gameObject.SetActive (true);

								// Keep card in memory
								DosGameManager.instance._card7played = gameObject;

							} else {

								// It is not this player's turn
								DosGameManager.instance._myTurn = false;

								// Set data
								LogEventRequest requestDraw = new LogEventRequest ();
								requestDraw.SetEventAttribute ("chal_id", GlobalGameManager.instance._loadedChallenge);
								requestDraw.SetEventKey ("play_card");
								requestDraw.SetEventAttribute ("l", _l);
								requestDraw.SetEventAttribute ("n", _n);
								// Only sevens carry a chosen colour; other cards send an empty
								// one.
								requestDraw.SetEventAttribute ("chosenColor", "");
								// The card leaves the hand only after the server accepts it. On
								// error it stays, with the turn still ended.
								requestDraw.Send ((response) => {

									// Check bug
									if (response.HasErrors) {

										Debug.Log (response.Errors.GetString ("challengeInstanceId"));

										// Turn on info panel
										DosGameManager.instance._gamePanel.gameObject.SetActive (false);
										DosGameManager.instance._textInfoPanel.text = ArabicFixer.Fix (LanguageManager.Instance.GetTextValue ("error"));
										DosGameManager.instance._infoPanel.gameObject.SetActive (true);

									} else {

										// Remove card
										DosGameManager.instance._cardsInHand.Remove (gameObject);

										// Update cards number
										DosGameManager.instance._playersScores [0].text = DosGameManager.instance._cardsInHand.Count.ToString ();

										// Destroy
										Destroy (gameObject);

									}
								});

							}

						}

					} else {

						// Can't play this card
						DosGameManager.instance._textInfoInGame.text = ArabicFixer.Fix (LanguageManager.Instance.GetTextValue ("cantplay"));

					}

				} else {

					// Display not your turn
					DosGameManager.instance._textInfoInGame.text = string.Empty;
					DosGameManager.instance._textInfoInGame.text = ArabicFixer.Fix (LanguageManager.Instance.GetTextValue ("notyourturn"));

				}
			}

		}

	}
}
