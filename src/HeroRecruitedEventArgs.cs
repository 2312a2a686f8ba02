using System;

/// <summary>
/// An empire recruited a hero offered by one of its hero unlock gauges.
/// </summary>
public class HeroRecruitedEventArgs : EventArgs
{
	public HeroRecruitedEventArgs(int empireIndex, int gaugeIndex, Hero hero)
	{
		this.EmpireIndex = empireIndex;
		this.GaugeIndex = gaugeIndex;
		this.Hero = hero;
	}

	public int EmpireIndex { get; private set; }

	public int GaugeIndex { get; private set; }

	public Hero Hero { get; private set; }
}
