/*
 * Contract for platform alerts, beeps and toast messages.
 */
using System.Threading.Tasks;

namespace DeliveryPlus.Core.Services
{
    public enum DialogButton
    {
        OKButton = 0,
		CancelButton = 1,
		Button3 = 2
    }

	public interface IDialogService
    {
        /// <summary>
        /// The result is nullable, so the alert can complete with no button chosen.
        /// </summary>
        Task<DialogButton?> DisplayAlertAsync(string Title, string Message, string Button1Text, string Button2Text, string Button3Text);
        void WarningBeep();
        void ShortBeep();
        Task ShowToastAsync(string Message);
    }
}
