using System;
using Cyrotor.Unity.Game;

/// <summary>
/// A war between two groups of empires, with how long it has lasted.
/// </summary>
public class WarInstance : IGameEntity, IDisposable
{
	public const float WarExhaustTrendCap = 10f;

	public WarInstance(GameEntityGUID guid)
	{
		this.GUID = guid;
	}

	public GameEntityGUID GUID { get; private set; }

	public WarGroup AttackerGroup { get; set; }

	public WarGroup DefenderGroup { get; set; }

	public int Duration { get; set; }

	public WarGroup WinnerWarGroup { get; set; }

	public WarGroup LooserWarGroup { get; set; }

	public void LoadGame(Game game)
	{
	}

	public void Dispose()
	{
		this.AttackerGroup = null;
		this.DefenderGroup = null;
		this.WinnerWarGroup = null;
		this.LooserWarGroup = null;
	}

	public override string ToString()
	{
		return string.Format("WarInstance #{0}", this.GUID);
	}
}
