/*
 * Exposes the name of the resource a cost uses.
 */
using Cyrotor;

public interface ICostResourceNameProvider
{
	StaticString ResourceName { get; }
}
