namespace Melnelin
{
	/// <summary>What the label at the screen's edge says.</summary>
	public enum EdgeLabelType
	{
		None,
		Caption,
		/// <summary>
		/// Used when dropping the held item at the top edge would use, equip or hand it over.
		/// </summary>
		Insert,
		/// <summary>
		/// Used when the held item fails the selection filter, or is unidentified while Fix or Food
		/// is open.
		/// </summary>
		Invalid
	}
}
