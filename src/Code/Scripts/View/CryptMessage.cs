/*
 * Scatters the words of a message as separate CryptWord objects across this object's
 * BoxCollider2D, and plays a reveal sequence once every word reports Revealed. SpawnMessage clones
 * the template for each word and places them. Update polls the words each frame and starts
 * RevealCoroutine once. That coroutine takes away player control, frames the words with a
 * Cinemachine target group and highlights them in order while a particle joiner travels between
 * them. It then returns control, fades the words and fires the completion callback and trigger.
 */
using Cinemachine;
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace Melnelin
{
	public class CryptMessage : MonoBehaviour
	{
		private List<CryptWord> _words = new List<CryptWord>();

		[SerializeField]
		private CryptWord _wordTemplate;

		[SerializeField]
		private CinemachineTargetGroup _CMtargetGroup;
		
		[SerializeField]
		private CinemachineVirtualCamera _CMtargetCamera;

		[SerializeField]
		private ParticleSystem _wordJoiner;

		[SerializeField]
		private string _defaultMessage;

		[SerializeField]
		private string _completedTrigger;

		public Action OnFinished;

		private BoxCollider2D _range;
		
		private bool _revealed;

		private void Awake()
		{
			_range = GetComponent<BoxCollider2D>();
		}

		void Start()
		{
			if (!string.IsNullOrEmpty(_defaultMessage))
			{
				string message = T.Obj(_defaultMessage);
				
				SpawnMessage(message);
			}
		}

		public void SpawnMessage(string message)
		{
			// Words keep message order in _words, which sets both their sorting order and the
			// order in which they are highlighted.
			string[] words = message.Split(' ');

			_words.Clear();
			
			for (int i = 0; i < words.Length; i++)
			{
				CryptWord word = Utils.duplicate(_wordTemplate.gameObject, null, true).GetComponent<CryptWord>();
				word.Word = words[i];
				word.SetSortingOrder(-50 + i);
				_words.Add(word);
			}

			int spawnPointsHorizontal = 3;
			int spawnPointsVertical = 3;
			float variation = 2;
			
			// The box is split into a 3 by 3 grid and each word gets a shuffled cell corner: for a
			// 9 by 6 box, cells are 3 by 2 and corners start at the box's lower-left. More than
			// nine words reuse cells through the modulo below.
			Vector2 cellSize = new Vector2(_range.size.x / spawnPointsHorizontal, _range.size.y / spawnPointsVertical);

			List<Vector2> selectedPositions = new List<Vector2>();
			
			Vector2 startPos = (Vector2)_range.bounds.center - (_range.size / 2.0f);
			Vector2 endPos = (Vector2)_range.bounds.center + (_range.size / 2.0f);
			
			for (int j = 0; j < spawnPointsVertical; j++)
			{
				for (int k = 0; k < spawnPointsHorizontal; k++)
				{
					selectedPositions.Add(startPos + new Vector2(k * cellSize.x, j * cellSize.y));
				}
			}

			selectedPositions = Utils.Shuffle(selectedPositions);
			
			for (int i = 0; i < _words.Count; i++)
			{
				Vector2 wordPos = selectedPositions[i % selectedPositions.Count];
				// Each position is jittered by up to 2 units on each axis, then clamped back
				// inside the box.
				wordPos += new Vector2(UnityEngine.Random.Range(-1.0f, 1.0f), UnityEngine.Random.Range(-1.0f, 1.0f)) * variation;

				wordPos.x = Mathf.Clamp(wordPos.x, startPos.x, endPos.x);
				wordPos.y = Mathf.Clamp(wordPos.y, startPos.y, endPos.y);
				
				_words[i].transform.position = wordPos;
			}
		}
		
		void Update()
		{
			if (DebugMenu.DEBUG_KEYS)
			{
				if (Input.GetKeyDown(KeyCode.G))
				{
					for (int i = 0; i < _words.Count; i++)
					{
						_words[i].Reveal();
					}
				}
			}

			if (!_revealed)
			{
				// This fires once all words are revealed; with no words spawned, the check passes
				// on the first update.
				if (!_words.Exists(x => !x.Revealed))
				{
					Reveal();
				}
			}
		}

		private void Reveal()
		{
			StartCoroutine(RevealCoroutine());
		}

		private IEnumerator RevealCoroutine()
		{
			Game.Player.ControlsEnabled = false;

			// Set before the first yield, so Update cannot start the sequence a second time.
			_revealed = true;

			for (int i = 0; i < _words.Count; i++)
			{
				_CMtargetGroup.AddMember(_words[i].transform, 1.0f, _words[i].Width / 2.0f);
			}
			
			_CMtargetCamera.gameObject.SetActive(true);

			yield return new WaitForSeconds(1.0f);
			
			Game.Audio.PlaySound("ui/sfx/stress");

			for (int i = 0; i < _words.Count; i++)
			{
				if (i == 0)
				{
					_wordJoiner.transform.position = _words[i].transform.position;
				}

				_words[i].Highlight();
				yield return new WaitForSeconds(0.3f);
				Game.Audio.PlaySound("ui/reveal");

				if (i < _words.Count - 1)
				{
					_wordJoiner.gameObject.SetActive(true);
					CryptWord next = _words[i + 1];
					_wordJoiner.transform.DOMove(next.transform.position, 0.2f);
				}

				yield return new WaitForSeconds(0.2f);
			}

			Game.Player.ControlsEnabled = true;

			_CMtargetCamera.gameObject.SetActive(false);

			yield return new WaitForSeconds(1.0f);
			
			
			for (int i = 0; i < _words.Count; i++)
			{
				_words[i].Fade();
			}

			// The object destroys itself after ten seconds only when a listener is attached to
			// OnFinished.
			if (OnFinished != null)
			{
				OnFinished();
			
				Destroy(gameObject, 10.0f);
			}

			if (!string.IsNullOrEmpty(_completedTrigger))
			{
				Game.Trigger(_completedTrigger);
			}
		}
	}
}
