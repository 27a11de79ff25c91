// The host's part for the crypt scenes: a CryptScene as a crypt's level holds it in a room. Its drifting
// sprite is a pivot with the sprite at its rim, its drifting line a text; the message template is a 35 x 35
// range holding a word template (a small text with its renderer and a trigger box), the target group camera
// that frames the words and the particles that join them. Templates start hidden; the art is blank.
using Melnelin;
using TMPro;
using UnityEngine;

namespace Example
{
	public static partial class GameScene
	{
		/// <summary>A crypt in <paramref name="room"/>, active; its message fires <paramref name="completedTrigger"/> once read.</summary>
		public static CryptScene Crypt(Transform room, string completedTrigger = null)
		{
			GameObject go = Wiring.Child(room, "Crypt");
			go.SetActive(false);
			CryptScene crypt = go.AddComponent<CryptScene>();
			GameObject sprite = Wiring.Child(go.transform, "SpriteTemplate");
			sprite.SetActive(false);
			Wiring.Child(sprite.transform, "Sprite").AddComponent<SpriteRenderer>().transform.localPosition = Vector3.right * 20f;
			Set(crypt, "_spriteTemplate", sprite);
			TMP_Text line = Wiring.Child(go.transform, "LineTemplate").AddComponent<TextMeshProUGUI>();
			line.gameObject.SetActive(false);
			Set(crypt, "_randomLineTemplate", line);
			GameObject message = Wiring.Child(go.transform, "MessageTemplate");
			message.SetActive(false);
			message.AddComponent<BoxCollider2D>().size = new Vector2(35f, 35f);
			CryptMessage cryptMessage = message.AddComponent<CryptMessage>();
			Set(cryptMessage, "_completedTrigger", completedTrigger);
			Set(crypt, "_messageTemplate", cryptMessage);
			GameObject word = Wiring.Child(message.transform, "WordTemplate");
			word.SetActive(false);
			word.AddComponent<TextMeshProUGUI>().fontSize = 2f;
			word.AddComponent<MeshRenderer>();
			word.AddComponent<BoxCollider2D>().isTrigger = true;
			Set(cryptMessage, "_wordTemplate", word.AddComponent<CryptWord>());
			Wiring.Fill(go);
			Get<Cinemachine.CinemachineVirtualCamera>(cryptMessage, "_CMtargetCamera").gameObject.SetActive(false);
			go.SetActive(true);
			return crypt;
		}
	}
}
