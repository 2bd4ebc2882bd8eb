/*
 * Declares an internal class that has only an empty parameterless constructor and no other
 * members.
 */
namespace DeliveryPlus.Core.Helpers
{
    class GroupedList
    {
        public GroupedList()
        {
        }
    }
}
