namespace TeamsAlertApp
{
	/// <summary>The corner of the primary screen where an alert window opens.</summary>
	public enum AlertWindowPosition
	{
		UpperLeft,
		UpperRight,
		LowerLeft,
		LowerRight
	}

	public enum AlertWindowSize
	{
		Small,
		Medium,
		Large
	}

	public enum AlertStyle
	{
	}
}
