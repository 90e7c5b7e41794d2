using System;

namespace GrapeCity.Enterprise.Data.DataEngine
{
	/// <summary>
	/// A report definition the engine cannot process.
	/// </summary>
	public class InvalidDefinitionException : Exception
	{
		public InvalidDefinitionException(string message) : base(message)
		{
		}
	}
}
