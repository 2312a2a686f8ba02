// Stand-in for the framework's GUI: a viewport keeps the state set on it; nothing is drawn.
public class AgePrimitiveViewport : AgePrimitive
{
}
