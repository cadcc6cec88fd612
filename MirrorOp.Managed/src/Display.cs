namespace MirrorOp.Managed
{
	/// <summary>
	/// Primary and Extended share display id 0 (SetDisplay sends the extended flag apart); other
	/// values 1 to 254 are raw display numbers. Secondary is the extended desktop.
	/// </summary>
	public enum Display
	{
		Primary = 0,
		Extended = 255,
		Secondary = Extended
	}
}
