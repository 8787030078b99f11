namespace IxdaNix.IDE
{
	/// <summary>
	/// Specifies the priority of a task item.
	/// </summary>

	public enum TaskPriority
	{
		/// <summary>
		/// Numbering starts at 1, and a higher number means a higher priority; 0 names no priority.
		/// </summary>
		Low = 1,
		Medium = 2,
		High = 3
	}
}
