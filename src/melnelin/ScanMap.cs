/*
 * Shows the scan map while the game state holds the "scanMap" token, switching Content through a
 * tooltip transition, and then keeps at most one ScanPlan active: the first in Plans whose name is
 * a held token.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

namespace Melnelin
{
    public class ScanMap : MonoBehaviour
    {
        [SerializeField] List<ScanPlan> Plans;
        [SerializeField] GameObject Content;
        readonly string TokenScanMap = "scanMap";
        ScanPlan _currentPlan;

        void Update()
        {
            bool scanMapVisible = Game.State.HasToken(TokenScanMap);
            if (Content.activeSelf != scanMapVisible)
            {
                // Content is switched inside the transition callback rather than immediately.
                Game.UI.Tooltips.ShowTransition(() => Content.SetActive(scanMapVisible), null, scanMapVisible);
            }
            if (scanMapVisible)
            {
                CheckPlanVisible();
            }
        }

        void CheckPlanVisible()
        {
            ScanPlan scanPlanToShow = null;
            // First match wins, so list order sets priority; with no match every plan is hidden.
            foreach (ScanPlan plan in Plans)
            {
                if (Game.State.HasToken(plan.name))
                {
                    scanPlanToShow = plan;
                    break;
                }
            }
            // Plans are only toggled when the chosen one changes.
            if (_currentPlan != scanPlanToShow)
            {
                _currentPlan = scanPlanToShow;
                foreach (ScanPlan plan in Plans)
                {
                    plan.gameObject.SetActive(plan == _currentPlan);
                }
            }
        }

    }
}
