/// <summary>
/// A diplomatic term offered by one empire to another, as carried by the signed-proposal event.
/// </summary>
public class DiplomaticTermProposal
{
	public DiplomaticTermProposal(Empire proposer, Empire receiver, StaticString termName)
	{
		this.Proposer = proposer;
		this.Receiver = receiver;
		this.TermName = termName;
	}

	public Empire Proposer { get; private set; }

	public Empire Receiver { get; private set; }

	public StaticString TermName { get; private set; }

	public override string ToString()
	{
		return string.Format("{0} ({1} -> {2})", this.TermName, (this.Proposer != null) ? this.Proposer.Name : null, (this.Receiver != null) ? this.Receiver.Name : null);
	}
}
