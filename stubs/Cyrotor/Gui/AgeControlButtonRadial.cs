// Stand-in for the framework's GUI: a radial button keeps the state set on it.
public class AgeControlButtonRadial : AgeControlButton
{

	public AgePrimitiveSector ReferenceSector { get; set; }
}
