namespace GrapeCity.Enterprise.Data.DataEngine.ExpressionEvaluation
{
	/// <summary>
	/// The kinds of step in a Previous path. Tablix, Column and Scope are the names the generator
	/// uses for what the path letters T, C and S parse to.
	/// </summary>
	internal enum PathItemType
	{
		None,
		Region,
		Cell,
		Column = Cell,
		Group,
		Member,
		Static,
		Scope = Static,
		Total,
		Tablix = Total
	}
}
