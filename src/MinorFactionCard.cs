using Cyrotor;

/// <summary>
/// Card showing a minor empire as seen by a major empire.
/// </summary>
public class MinorFactionCard : GuiBehaviour
{
	public MajorEmpire MajorEmpire { get; private set; }

	public MinorEmpire MinorEmpire { get; private set; }

	public StaticString ImageSize { get; private set; }

	public void Refresh(MajorEmpire majorEmpire, MinorEmpire minorEmpire, StaticString imageSize)
	{
		this.MajorEmpire = majorEmpire;
		this.MinorEmpire = minorEmpire;
		this.ImageSize = imageSize;
		this.AgeTransform.Visible = minorEmpire != null;
	}
}
