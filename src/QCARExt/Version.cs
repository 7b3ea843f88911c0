namespace QCARExt
{
	/// <summary>
	/// Version of the AR extension, logged when the scene manager starts.
	/// </summary>
	public static class Version
	{
		public const string Ver = "1.0.0";
	}
}
