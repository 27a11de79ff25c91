// Stand-in for UnityEngine.U2D (the 2D Sprite Shape package): its renderer as a plain state holder.
namespace UnityEngine.U2D
{
	public sealed class SpriteShapeRenderer : Renderer { }
}
