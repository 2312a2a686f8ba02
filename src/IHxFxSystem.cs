// Stand-in for the effects system: it hands out the system components registered on it; nothing is drawn.
public interface IHxFxSystem
{
	T GetHxFxSystemComponent<T>() where T : class;
}
