/*
 * Fills the credits text from a text asset, then, while the game state reports the "_roll" token,
 * scrolls the container up each frame. It returns to the menu five seconds after the scroll stops,
 * or earlier when Cancel is pressed once the room has run for over two seconds. The _loading flag
 * gates both triggers, so the menu load is requested once.
 */
using DG.Tweening;
using RTLTMPro;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Melnelin
{
    public class Credits : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text CreditRoll;

        [SerializeField]
        private RectTransform CreditsContainer;

        [SerializeField]
        private TextAsset CreditsData;

        private float RollSpeed = 45;

        private float MenuTimer;
        private bool _loading;

        private TextStrings.CachedText _hintSkip;

        void Start()
        {
            CreditRoll.SetText(CreditsData.text);
        }

        private void Update()
        {
            if (Game.State.HasToken("_roll"))
            {
                // The scroll stops once the container has risen by the text height plus 340. For
                // example, a text 1000 tall stops at y = 1340.
                var finalY = 340 + CreditRoll.rectTransform.sizeDelta.y;
                var pos = CreditsContainer.anchoredPosition;
                if (pos.y < finalY)
                {
                    // At the fixed 45 units per second, that 1000-tall text takes about 30 seconds
                    // to roll.
                    pos.y += Time.deltaTime * RollSpeed;
                    CreditsContainer.anchoredPosition = pos;                    
                } else {
                    // The five-second menu countdown only advances once the scroll has reached its
                    // end.
                    MenuTimer += Time.deltaTime;
                }

                // The skip hint is shown each frame after two seconds, and hides again once
                // loading starts.
                if (Game.RoomList.RoomTime > 2f && !_loading) {
                    Game.UI.Captions.AddControlHint(T.UI("ui_credits_skip_hint", "Cancel", ref _hintSkip));
                    if (GameInput.GetButtonDown("Cancel"))
                    {
                        GoToMenu();
                    }
                }
                if (MenuTimer > 5f && !_loading) {
                    GoToMenu();
                }
            }
        }

        private void GoToMenu()
        {
            _loading = true;
            Loading.LoadRemote(Loading.Menu, null, Loading.Purpose.Normal);
        }
    }
}
