using UnityEngine;

/// <summary>
/// Draws a disk (a vision or influence range) around its object; the drawn disk is kept as state.
/// </summary>
public class DiskRenderer : MonoBehaviour
{
	public int ManagerIndex;

	public Color32 Color { get; set; }

	public float Radius { get; set; }

	public float Radius2 { get; set; }

	public bool Hidden { get; set; }

	public Vector3 DrawnPosition { get; private set; }

	public float DrawnRadius { get; private set; }

	public bool Drawn { get; private set; }

	public void Draw()
	{
		this.DrawnPosition = this.transform.position;
		this.DrawnRadius = this.Radius;
		this.Drawn = true;
	}

	public void ForceDiskPosition()
	{
		this.DrawnPosition = this.transform.position;
	}

	public void Release()
	{
		this.Drawn = false;
	}
}
