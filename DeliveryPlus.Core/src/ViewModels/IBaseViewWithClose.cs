/*
 * Implemented by views that can be closed on request; CallClose returns a bool asynchronously.
 */
using System.Threading.Tasks;

namespace DeliveryPlus.Core.ViewModels
{
	public interface IBaseViewWithClose
	{
		Task<bool> CallClose();
	}
}
