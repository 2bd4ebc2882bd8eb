namespace DeliveryPlus.Core.Enums
{
	public enum ImageOrientation
	{
		/// <summary>
		/// The first member is 0, so an unset orientation falls back to image left, text right.
		/// </summary>
		ImageToLeft,      // Image at left, Text to right (default)
		ImageOnTop,       // Image at top, Text below
		ImageToRight,     // Image at right, Text to left
		ImageOnBottom,    // Image at bottom, Text above
		ImageCentered     // Image is centered (no text)
	}
}
