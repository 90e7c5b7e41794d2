namespace GrapeCity.Enterprise.Data.Expressions.Evaluation
{
	/// <summary>
	/// An object whose members an expression reaches by name, such as the report's custom code.
	/// </summary>
	public interface IDynamicObject
	{
		object GetValue(string name);

		object Invoke(string name, object[] args);
	}
}
