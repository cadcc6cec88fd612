namespace Crestron.Zalbera.Common.Impl.Logger
{
	/// <summary>
	/// Constants for Analytics
	/// </summary>
	public sealed class AnalyticConsts
	{
		public const string StartButtonEnabledUser = "##StartButtonEnabledUser##";
		public const string StopButtonEnabledUser = "##StopButtonEnabledUser##";
		public const string StartButtonPressedWC = "##StartButtonPressedWC##";
		/// <summary>
		/// StartButtonEnabled holds the text of a stop marker, so log searches on that value
		/// cannot tell it apart from a stop marker.
		/// </summary>
		public const string StopButtonPressedWC = "##StopButtonPressedWC##";
		public const string StartButtonEnabled = "##StopButtonEnabled##";
		/// <summary>
		/// Written as both key and value on highlighted events.
		/// </summary>
		public const string HighlightMarker = "##HLTK1##";
	}
}
