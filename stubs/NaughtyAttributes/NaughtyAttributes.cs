// Stand-in for NaughtyAttributes (inspector attributes): plain markers, no inspector here.
using System;

namespace NaughtyAttributes
{
	public enum EButtonEnableMode
	{
		Always,
		Editor,
		Playmode
	}

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class ButtonAttribute : Attribute
	{
		public ButtonAttribute(string text, EButtonEnableMode enabledMode) { }
	}
}
