// Stand-in for the framework's GUI: a blurred background behind a window; nothing is drawn.
public class GuiBlurBackground : GuiBehaviour
{
}
