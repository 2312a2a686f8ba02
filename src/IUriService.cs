/*
 * Service resolving a URI, whole or split into segments, to a sequence of objects.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Framework;

public interface IUriService : IService
{
	IEnumerable<object> GetObjects(string uri);

	IEnumerable<object> GetObjects(string[] segments);
}
