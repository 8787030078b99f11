namespace IxdaNix.DOM
{
	/// <summary>
	/// Raised when a project has been added to a solution
	/// </summary>
	public delegate void ProjectAddedEventHandler(Solution sender, Project project);

	/// <summary>
	/// Raised when a project item has been selected
	/// </summary>
	public delegate void ProjectItemSelectedEventHandler(Solution sender, ProjectItem item);

	/// <summary>
	/// Raised when a project has been removed from a solution
	/// </summary>
	public delegate void ProjectRemovedEventHandler(Solution sender, Project project);

	/// <summary>
	/// Raised when a project has been renamed
	/// </summary>
	public delegate void ProjectRenamedEventHandler(Solution sender, Project project, string oldName);

	/// <summary>
	/// Raised before a solution is closed; set Cancel to keep it open
	/// </summary>
	public delegate void QueryCloseSolutionEventHandler(Solution sender, ref bool Cancel);

	/// <summary>
	/// Raised when a solution has been renamed
	/// </summary>
	public delegate void SolutionRenamedEventHandler(Solution sender, string oldName);
}
