namespace GrapeCity.Enterprise.Data.DataEngine.DataProcessing
{
	/// <summary>
	/// Where a scope stands in a tablix; scopes outside a tablix stay Undefined, also called None.
	/// </summary>
	internal enum TablixPosition
	{
		Undefined = 0,
		None = Undefined,
		RowHeader,
		ColumnHeader,
		Body
	}
}
