// Stand-in for Coffee.UIEffects (mesh and material effects on UI graphics): UIShadow and UIEffect as
// state holders.
using UnityEngine.EventSystems;

namespace Coffee.UIEffects
{
	public enum EffectMode
	{
		None, Grayscale, Sepia, Nega, Pixel
	}

	public enum ColorMode
	{
		Multiply, Fill, Add, Subtract
	}

	public class UIShadow : UIBehaviour { }

	public class UIEffect : UIBehaviour
	{
		public EffectMode effectMode;
		public ColorMode colorMode;
		public float colorFactor = 1f;
	}
}
