namespace DeliveryPlus.Core.Helpers
{
	/// <summary>
	/// May be declared in platform specific code
	/// </summary>
	public interface ITextMeter
	{
		/// <summary>
		/// Returns a measured size for text laid out in the given width; fontName may be left null.
		/// </summary>
		double MeasureTextSize(string text, double width, double fontSize, string fontName = null);
	}
}
