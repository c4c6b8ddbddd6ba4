/*
 * Outcomes of checking a proposed tag name: accepted, empty, or duplicate.
 */
namespace SmartMovie
{
	public enum TagValidationResult
	{
		Ok,
		EmptyName,
		NameAlreadyExists
	}
}
