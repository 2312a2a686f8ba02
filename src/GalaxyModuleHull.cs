using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The hull of a ship model: it carries the empire's logo and the scan view icon, and lists the
/// hulls it fires at (rebuilt in each target pass). Nothing is drawn.
/// </summary>
public class GalaxyModuleHull : GalaxyModule
{
	public float DisappearanceDelayAfterDestruction;

	private readonly List<TargetRecord> targets = new List<TargetRecord>();

	public string MainLogoName { get; private set; }

	public Color MainLogoColor { get; private set; }

	public int MainLogoEmpireIndex { get; private set; }

	public GameObject ScanViewIcon { get; private set; }

	public bool InTargetPass { get; private set; }

	public List<TargetRecord> Targets
	{
		get
		{
			return this.targets;
		}
	}

	// Back to the settings a new hull model starts with.
	public void Reset(string modelName)
	{
		this.DisappearanceDelayAfterDestruction = 1f;
		this.MainLogoName = string.Empty;
	}

	public void SetMainLogoInformation(string logoName, Color logoColor, int empireIndex)
	{
		this.MainLogoName = logoName;
		this.MainLogoColor = logoColor;
		this.MainLogoEmpireIndex = empireIndex;
	}

	public void SetScanViewIcon(GameObject scanViewIcon)
	{
		this.ScanViewIcon = scanViewIcon;
	}

	public void StartTargetPass()
	{
		this.targets.Clear();
		this.InTargetPass = true;
	}

	public void AddTarget(GalaxyModuleHull target, float damagePerSecond, float totalDamage)
	{
		this.targets.Add(new TargetRecord(target, damagePerSecond, totalDamage));
	}

	public void EndTargetPass()
	{
		this.InTargetPass = false;
	}

	public struct TargetRecord
	{
		public TargetRecord(GalaxyModuleHull target, float damagePerSecond, float totalDamage)
		{
			this.Target = target;
			this.DamagePerSecond = damagePerSecond;
			this.TotalDamage = totalDamage;
		}

		public GalaxyModuleHull Target { get; private set; }

		public float DamagePerSecond { get; private set; }

		public float TotalDamage { get; private set; }
	}
}
