/// <summary>
/// Base for prompt-window parts. Bind stores the window and looks up the node by GUID, and GameNode
/// changes only when the lookup succeeds. Unbind clears both.
/// </summary>
public class ContextualPromptComponent : GuiBehaviour
{
	protected ContextualPromptWindow PromptWindow { get; set; }
	protected GameNode GameNode { get; set; }

	public virtual void Bind(ContextualPromptWindow promptWindow, GameEntityGUID nodeGUID)
	{
		this.PromptWindow = promptWindow;
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		Gui.AssertNotNull(service);
		GameNode gameNode = null;
		if (service.TryGetValue(nodeGUID, out gameNode))
			this.GameNode = gameNode;
	}

	public virtual void Unbind()
	{
		this.PromptWindow = null;
		this.GameNode = null;
	}
}
