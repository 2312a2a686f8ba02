using System;
using System.Collections.Generic;
using Cyrotor.AI.Common.Routing;
using Cyrotor.Unity.Framework;

/// <summary>
/// Routes the AI's requests to the game's objects: "empires" (all the empires of the game),
/// "empires/{index}" (one of them) and "elements/{type}" (the elements of a database, see
/// RestSegmentMethods). A malformed request is a bad request; a route or index that names nothing is
/// not found.
/// </summary>
public class UriService : IUriService
{
	public IEnumerable<object> GetObjects(string uri)
	{
		if (uri == null)
		{
			throw new BadRequestException("The uri is null.");
		}

		return this.GetObjects(uri.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries));
	}

	public IEnumerable<object> GetObjects(string[] segments)
	{
		if (segments == null || segments.Length == 0)
		{
			throw new BadRequestException("The uri has no segment.");
		}

		switch (segments[0].ToLowerInvariant())
		{
		case "empires":
			return this.GetEmpires(segments);
		case "elements":
			if (segments.Length != 2)
			{
				throw new BadRequestException("Expected elements/{type}.");
			}
			return RestSegmentMethods.GetElements(segments[1]);
		default:
			throw new NotFoundException(string.Format("No route for '{0}'.", string.Join("/", segments)));
		}
	}

	private IEnumerable<object> GetEmpires(string[] segments)
	{
		IGameService gameService = Services.GetService<IGameService>();
		if (gameService == null || gameService.Game == null)
		{
			throw new NotFoundException("There is no game.");
		}

		Cyrotor.Unity.Game.Empire[] empires = gameService.Game.Empires;
		if (segments.Length == 1)
		{
			return empires;
		}

		int index;
		if (segments.Length != 2 || !int.TryParse(segments[1], out index))
		{
			throw new BadRequestException("Expected empires/{index}.");
		}

		if (index < 0 || index >= empires.Length)
		{
			throw new NotFoundException(string.Format("There is no empire #{0}.", index));
		}

		return new object[] { empires[index] };
	}
}
