// Stand-in for the framework's GUI: a radial drag area keeps the state set on it.
public class AgeControlDragAreaRadial : AgeControlDragArea
{
}
