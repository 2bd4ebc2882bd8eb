namespace DeliveryPlus.Core.DBServices.Models
{
	/// <summary>
	/// ID identifies the row; AlternateKey links a row and its ORM model, and is filled by
	/// SetAlternateKey.
	/// </summary>
	public interface IDBModel
	{
        // Unique Row ID
        int ID { get; set; }

        // Unique Key for navigating between DB and ORM Model
		string AlternateKey { get; set; }

        // Method called to set the AlternateKey value
		void SetAlternateKey();
	}
}
