/*
 * Lets a type say whether it applies to another value of type T.
 */
namespace GrapeCity.Enterprise.Data.DataEngine
{
	public interface IIsApplicable<T>
	{
		bool IsApplicable(T other);
	}
}
