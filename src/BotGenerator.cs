/*
 * Spawns a crowd of randomised bots as children of this object. Awake builds a list of candidate
 * local positions from one of four sources: scattered points around the nodes and links of a
 * WalkPath on the same object, the given spot transforms, the box collider's grid, or the origin
 * alone. Start then turns a density-sized share of those positions into bot instances. When a path
 * is present, it also groups some bots so that they follow a leader. Positions are used up as bots
 * are placed, so no position is taken twice.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Melnelin
{
	public class BotGenerator : MonoBehaviour
	{
		public Bot m_BotPrefab;
		
		/// <summary>
		/// Half-width, in degrees, of the random spread around the look-at direction: 30 gives a
		/// heading within ±30° of facing m_LookAt.
		/// </summary>
		public float m_LookTolerance = 30.0f;
		/// <summary>
		/// Fraction of candidate positions that get a bot, rounded up in Awake.
		/// </summary>
		public float m_Density = 0.2f;
		/// <summary>
		/// Maximum random offset per axis added to each bot's chosen position.
		/// </summary>
		public float m_JitterDistance = 0.6f;
        /// <summary>
        /// Grid spacing used when positions come from the box collider.
        /// </summary>
        [SerializeField]
		private float m_MinDistance = 2.4f;
		
		public Transform m_LookAt;
		public Transform[] m_Spots;

        [SerializeField]
		private string TopicKey;
        [SerializeField]
		private string TalkTrigger;
		
		private BoxCollider2D m_BoxCollider;
		/// <summary>
		/// Candidate spawn points in this object's local space, filled in Awake and drained by
		/// updateBots.
		/// </summary>
		private List<Vector2> m_LocalPositions;
		private int m_MaxBotCount;
		
		private List<Bot> _bots;
		private WalkPath _path;

        private void Awake()
        {
            m_BoxCollider = GetComponent<BoxCollider2D>();
			
			m_LocalPositions = new List<Vector2>();
			
			_path = GetComponent<WalkPath>();
			if (_path != null)
			{
				// Expected bots per unit of area around a node and per unit of length times radius
				// along a link.
				float baseDensity = 0.06f;
				float linkDensity = 0.02f;
				for (int i = 0; i < _path.Nodes.Count; i++)
				{
					// Disc area times density: radius 5 gives 25·π·0.06 ≈ 4.7, which rounds to 5,
					// and the integer Random.Range then picks 0 to 4.
					int count = Mathf.RoundToInt(Mathf.Pow(_path.Nodes[i].Radius, 2) * Mathf.PI * baseDensity);
					count = Random.Range(0, count);

					var node = _path.Nodes[i];
					for (int j = 0; j < count; j++)
					{
						// Random point
						Vector3 p = (Vector3)node.Position + Quaternion.Euler(0, 0, Random.Range(0, 360)) * Vector3.up * Random.Range(0, node.Radius * 0.8f);
						// Node positions are in the WalkPath's local space, which is this object's
						// own space because the path is a component on it.
						m_LocalPositions.Add(p);
					}
					
					// Add nodes between connections
					for (int j = 0; j < node.Links.Count; j++)
					{
						var dest = _path.Nodes[node.Links[j]];
						// Side direction across the link, used to spread points to either side of
						// the line between the two nodes.
						Vector2 n = Vector2.Perpendicular((dest.Position - node.Position).normalized);
						float d = Vector2.Distance(node.Position, dest.Position);
						float r = (node.Radius + dest.Radius) / 2;
						float rmin = Mathf.Min(node.Radius, dest.Radius);

						// Use average radious between points
						count = Mathf.RoundToInt(d * r * linkDensity);
						count = Random.Range(0, count);
						for (int k = 0; k < count; k++)
						{
							Vector2 pos = Vector2.Lerp(node.Position, dest.Position, Random.value);
							// The spread is limited to half the smaller radius, so points stay
							// within the narrower end of the link.
							pos += n * Random.Range(-1f, 1f) * rmin / 2f;
							m_LocalPositions.Add(pos);
						}
					}
				}
			}
			else if (m_Spots != null && m_Spots.Length > 0)
			{
		        // Spot world positions are converted into this object's local space so that they
		        // match how buildBot places bots.
		        for (int i = 0; i < m_Spots.Length; i++) {
					m_LocalPositions.Add(transform.InverseTransformPoint(m_Spots[i].position));
				}
            }
			else if (m_BoxCollider == null)
			{
				m_LocalPositions.Add(Vector2.zero);
			}
			else
			{
		        // Columns fit along size.x and rows along size.y. Size 5 with spacing 2.4 gives
		        // floor(2.08) = 2 columns at x = -2.5 and -0.1. At least one is always kept.
		        int maxChildrenVertical = Mathf.Max(1, Mathf.FloorToInt(m_BoxCollider.size.x / m_MinDistance));
		        int maxChildrenHorizontal = Mathf.Max(1, Mathf.FloorToInt(m_BoxCollider.size.y / m_MinDistance));
					
				for (int y = 0; y < maxChildrenHorizontal; y++) {
					for (int x = 0; x < maxChildrenVertical; x++) {
						float posX = x * m_MinDistance - m_BoxCollider.size.x / 2f;
						float posY = y * m_MinDistance - m_BoxCollider.size.y / 2f;

					    m_LocalPositions.Add(new Vector2(posX, posY));
			        }
		        }
			}
			
			// For example, 12 positions at density 0.2 gives ceil(2.4) = 3 bots.
			m_MaxBotCount = Mathf.CeilToInt(m_LocalPositions.Count * m_Density);
			
			_bots = new List<Bot>();
		}

		private void Start()
		{
			// Bots must exist before CreateGroups can pair them, so placement runs first.
			updateBots();
			if (_path != null)
			{
				CreateGroups();
			}
        }
		
		private void updateBots()
		{
			int count = m_MaxBotCount;
			
            // A density above 1 would ask for more bots than there are positions, so the count is
            // capped.
            count = Mathf.Min(count, m_LocalPositions.Count);
				
            for (int i = 0; i < count; i++) {
				Vector2 localPosition = Utils.randomItem<Vector2>(m_LocalPositions.ToArray());
				// Removing the chosen position keeps later picks from reusing it.
				m_LocalPositions.Remove(localPosition);

				GameObject bot = buildBot(localPosition);
				_bots.Add(bot.GetComponent<Bot>());
            }
		}

		private GameObject buildBot(Vector2 localPosition, string nick = null)
		{
            GameObject botObject = UnityEngine.Object.Instantiate(m_BotPrefab.gameObject);
            botObject.SetActive(true);
            botObject.transform.parent = transform;
			// The jitter is uniform in a square of half-side m_JitterDistance around the chosen
			// point.
			botObject.transform.localPosition = localPosition +
				m_JitterDistance * new Vector2(
					Random.value * 2 - 1f,
					Random.value * 2 - 1f);
			
			float angle = Random.value * 360f;
			if (m_LookAt != null)
			{
				// The angle is measured from the bot's world position after jitter. It is negated
				// when written to the z rotation below.
				angle = Utils.Vector2Angle(m_LookAt.position - botObject.transform.position);
				angle += m_LookTolerance * (Random.value * 2f - 1f);
			}
			
			botObject.transform.eulerAngles = new Vector3(0f, 0f, -angle);
			
			Bot bot = botObject.GetComponent<Bot>();
			// The TopicKey and TalkTrigger overrides are copied onto the bot only when set, so the
			// prefab's own values stay otherwise.
			bot.m_Randomized = true;
			
            if (!string.IsNullOrEmpty(TopicKey))
            {
                bot.TopicKey = TopicKey;
            }

            if (!string.IsNullOrEmpty(TalkTrigger))
            {
                bot.Trigger = TalkTrigger;
            }

			return botObject;
		}

		private void CreateGroups()
		{
			// One group per five bots, rounded: 10 bots give 2 leaders.
			int groupsCount = Mathf.RoundToInt(_bots.Count * 0.2f);
			var pool = new List<Bot>(_bots);

			float groupRadius = 3f;
			for (int i = 0; i < groupsCount; i++)
			{
				// Pick random leader
				Bot groupLeader = Utils.randomItem<Bot>(pool);
				// The leader leaves the pool, so it can neither lead again nor become a member.
				pool.Remove(groupLeader);

				// Pick group members from remaining bots, only bots that are unassigned
				var groupMembers = pool.FindAll(x => x != groupLeader && x.Walk.Following == null && Vector2.Distance(x.transform.position, groupLeader.transform.position) < groupRadius);
				groupMembers = Utils.Shuffle<Bot>(groupMembers);
				// The integer Random.Range(1, 3) yields 1 or 2 members, limited to how many nearby
				// free bots exist.
				int max = Mathf.Min(Random.Range(1, 3), groupMembers.Count);
				for (int j = 0; j < max; j++)
				{
					var m = groupMembers[j];
					pool.Remove(m);
					m.Walk.Following = groupLeader.Walk;

					Vector3 posOffset = groupLeader.transform.position - m.transform.position;
					// The offset runs from the member to the leader, capped at 1.5 units. BotWalk
					// adds it to the leader's target position.
					posOffset = Vector2.ClampMagnitude(posOffset, 1.5f);
					m.Walk.FollowOffset = posOffset;
				}
			}
		}
	}
}
