// Stand-in for the framework's GUI: a line keeps the state set on it; nothing is drawn.
public class AgePrimitiveLine : AgePrimitive
{
}
