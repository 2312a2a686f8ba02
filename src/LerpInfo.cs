/// <summary>
/// Holds a lerp's enabled flag, speed, start time, and from and to values of type T.
/// </summary>
public struct LerpInfo<T>
{
	public bool Enabled;

	public float Speed;

	public float StartTime;

	public T From;

	public T To;
}
