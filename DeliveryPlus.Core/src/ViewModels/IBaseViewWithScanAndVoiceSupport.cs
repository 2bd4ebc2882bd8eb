namespace DeliveryPlus.Core.ViewModels
{
	/// <summary>
	/// Defines a view's support for scanner and voice functionality
	/// </summary>
	public interface IBaseViewWithScanAndVoiceSupport
	{
		// View access to voice
		bool ViewSupportsVoice { get; }

		// View access to scanner
		bool ViewSupportsScanner { get; }

	}
}
