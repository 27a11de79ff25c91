/*
 * Each frame derives a state for every node from the token named after this plan and the token
 * named after the node, plays the matching Animator state on nodes whose state changed, and shows
 * Results only while the plan token is "results".
 */
using UnityEngine;
using UnityEngine.Assertions;
using System.Collections.Generic;

namespace Melnelin
{
    public class ScanPlan : MonoBehaviour
    {
        [SerializeField] List<GameObject> Nodes, Results;
        List<NodeState> _nodeStates;
        /// <summary>
        /// Starts true so the first update hides Results unless the plan token is "results".
        /// </summary>
        bool _resultsVisible = true;

        enum NodeState
        {
            Hidden,
            Planned,
            Active,
            Scanning
        }

        void Start()
        {
            UpdateNodeStates();
        }

        void Update()
        {
            UpdateNodeStates();
        }

        public void UpdateNodeStates()
        {
            if (_nodeStates == null)
            {
                // Every node starts as Hidden, so the first pass calls SetNodeState only for nodes
                // in another state.
                _nodeStates = Nodes.ConvertAll((x) => NodeState.Hidden);
            }

            var nodeToken = Game.State.GetToken(name);
            for (int i = 0; i < Nodes.Count; i++)
            {
                var state = NodeState.Hidden;

                var token = Game.State.GetToken(Nodes[i].name);
                // Checks run in rising priority and later ones overwrite: Scanning beats Active
                // beats Planned. With plan token "fullplan" and node token "1" the node is Active;
                // with plan token "scan" every node is Scanning.
                if (nodeToken == "fullplan" || token == "plan")
                {
                    state = NodeState.Planned;
                }
                if (nodeToken == "fullactive" || nodeToken == "results" || token == "1")
                {
                    state = NodeState.Active;
                }
                if (nodeToken == "scan")
                {
                    state = NodeState.Scanning;
                }
                // The Animator is only touched when a node's state changes.
                if (_nodeStates[i] != state)
                {
                    _nodeStates[i] = state;
                    SetNodeState(Nodes[i], state);
                }
            }
            bool visible = (nodeToken == "results");
            if (_resultsVisible != visible)
            {
                _resultsVisible = visible;
                for (int i = 0; i < Results.Count; i++)
                {
                    Results[i].SetActive(_resultsVisible);
                }
            }
        }

        void SetNodeState(GameObject node, NodeState state)
        {
            Animator animator = node.GetComponent<Animator>();
            // Animator states must be named like the NodeState values.
            animator.Play(state.ToString());
            // Keeps the played state when ScanMap deactivates the plan.
            animator.keepAnimatorStateOnDisable = true;
            // Gives the node's last child the inverse of the node's scale so it keeps its own
            // size: a node scaled 2 gives that child 0.5.
            node.transform.GetChild(node.transform.childCount - 1).localScale = new Vector3(1 / node.transform.localScale.x, 1 / node.transform.localScale.y, 1 / node.transform.localScale.z);
        }
    }
}
