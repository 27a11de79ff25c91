/*
 * Tags a floor object with the AudioManager floor type it represents.
 */
using UnityEngine;

namespace Melnelin
{
	public class FloorMaterial : MonoBehaviour
	{
		public AudioManager.FloorType Material;
	}
}
