namespace Welsarex
{
	/// <summary>
	/// How DynamicText writes its number; Plain is the default.
	/// </summary>
	public enum DynamicTextFormat
	{
		Plain = 0,
		CommaSeparated
	}
}
