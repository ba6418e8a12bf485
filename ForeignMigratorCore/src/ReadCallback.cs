namespace ForeignMigratorCore
{
	/// <summary>
	/// Stage of object deserialization passed to read callback
	/// </summary>
	public enum ReadStage
	{
		/// <summary>
		/// Begin is passed when an element opens, End when it closes.
		/// </summary>
		Begin = 0,
		End = 1,
		Started = Begin,
	}

	/// <summary>
	/// Called for each deserialized object; returns true if object was processed
	/// </summary>
	public delegate bool ReadCallback(object obj, ReadStage stage);
}
