// Stand-in for the framework's GUI: a wheel area keeps the state set on it.
public class AgeControlWheelArea : AgeControl
{

	public float Increment { get; set; }
}
