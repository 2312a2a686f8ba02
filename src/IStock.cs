/*
 * A settable stock amount of one named resource.
 */
using Cyrotor;

public interface IStock
{
	StaticString ResourceName { get; }

	float Stock { get; set; }
}
