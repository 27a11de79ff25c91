/*
 * Turns content on or off from conditions on Game.State tokens and, when Periods is set, the
 * current time-of-day period. Start parses Tokens into TokenInput records; UpdateState requires
 * every condition to hold, then checks the period. On a change it either enables the
 * SwitchInteractive's Interactive or sets every child active. Update re-checks each frame, except
 * when Periods is set, the camera reports the object on screen and the screen is not faded, so
 * such switches change only off screen or under a fade.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Melnelin
{
    public class Switch : MonoBehaviour
    {
        public List<string> Tokens;

        [Header("Daytime:")] 
        public List<GameTime.Period> Periods;
        
        private bool started;
        /// <summary>
        /// Starts as Unknown, so the first UpdateState always applies On or Off.
        /// </summary>
        private State _state;
        private SwitchInteractive _interactive;
        private TokenInput[] _tokensData;

        /// <summary>
        /// One parsed condition: a leading ! inverts it; a|b holds when either token is set; a=v
        /// holds when the token's value equals v; otherwise the token must be set.
        /// </summary>
        private class TokenInput
        {
            public bool inverted;
            
            public bool hasValue;
            public TokenData token;

            public TokenData token2;
            
            public string value;
        }

        public class TokenData
        {
            public bool local;
            
            public bool notification;

            public string token;
        }

        private enum State
        {
            Unknown, On, Off
        }
        
        private void Start()
        {
            _interactive = GetComponent<SwitchInteractive>();
            started = true;
            ParseTokens();
            UpdateState();
        }

        /// <summary>
        /// Only re-parses; the next Update or OnEnable applies the result. Before Start it does
        /// nothing, since Start parses.
        /// </summary>
        public void OnTokensUpdated()
        {
            if (started)
            {
                ParseTokens();
            }
        }
        
        /// <summary>
        /// Each part may start with _ or *, which is stripped. Example: !_door=open gives inverted,
        /// token door, value open. The | case is tested before =.
        /// </summary>
        private void ParseTokens()
        {
            _tokensData = new TokenInput[Tokens.Count];
            for (int t = 0; t < Tokens.Count; t++)
            {
                string it = Tokens[t];
                TokenInput ti = new TokenInput();
                ti.inverted = it[0] == '!';
                if (ti.inverted) it = it.Substring(1);

                if (it.Contains("|"))
                {
                    string[] tsplit = it.Split('|');
                    ti.token = ParseToken(tsplit[0]);
                    ti.token2 = ParseToken(tsplit[1]);
                }
                else if (it.Contains("="))
                {
                    string[] tsplit = it.Split('=');
                    ti.token = ParseToken(tsplit[0]);
                    
                    ti.value = tsplit[1];
                    ti.hasValue = true;
                }
                else
                {
                    ti.token = ParseToken(it);    
                }
                
                
                _tokensData[t] = ti;
            }
        }

        private TokenData ParseToken(string token)
        {
            TokenData res = new TokenData();
            res.local = token[0] == '_';
            res.notification = token[0] == '*';
            res.token = token;
            
            if (res.local || res.notification) res.token = res.token.Substring(1);
            return res;
        }

        private void OnEnable()
        {
            // Refreshes on re-enable; before Start, Start does the first update.
            if (started)
            {
                UpdateState();
            }
        }
        
        private void Update()
        {
            bool updateState = true;      
            
            if (Periods.Count > 0 &&
                Game.Camera.IsOnScreen(transform.position, 10f) &&
                !Game.UI.IsScreenFaded())
            {
                updateState = false;
            }

            if (updateState)
            {   
                UpdateState();
            }
        }

        private void UpdateState()
        {
            State state = State.On;
            for (int t = 0; t < _tokensData.Length; t++)
            {
                TokenInput ti = _tokensData[t];
                bool res;
                if (ti.token2 != null)
                {
                    res = Game.State.HasToken(ti.token) || Game.State.HasToken(ti.token2);
                }
                else if (ti.hasValue)
                {
                    res = Game.State.GetToken(ti.token) == ti.value;
                }
                else
                {
                    res = Game.State.HasToken(ti.token);    
                }

                // Inversion applies after the | or = test, so !a|b holds only when neither token
                // is set.
                if (ti.inverted) res = !res;
                    
                if (!res)
                {
                    state = State.Off;
                    // One failing condition is enough, so the loop stops.
                    break;
                }
            }

            // A period outside the list turns it Off even when all tokens hold; an empty Periods
            // list ignores time.
            if (Periods.Count > 0 && !Periods.Contains(Game.Time.currentPeriod))
            {
                state = State.Off;
            }

            // Only changes are applied, so children are not toggled every frame.
            if (_state != state)
            {
                SetContentState(state);
            }
        }

        private void SetContentState(State state)
        {
            _state = state;

            if (_interactive != null)
            {
                _interactive.interactive.enabled = state == State.On;
            }
            else
            {
                // Without SwitchInteractive, every direct child is toggled, not this object
                // itself.
                for (int i = 0; i < transform.childCount; i++)
                {
                    transform.GetChild(i).gameObject.SetActive(state == State.On);
                }
            }
        }
    }
}
