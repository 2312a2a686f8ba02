/*
 * Carries a signed diplomatic term proposal for an empire. ToString delegates to the proposal, so
 * it throws if DiplomaticTermProposal is null, which the public setter allows.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventDiplomaticTermProposalSigned : EmpireEvent
{
  public EventDiplomaticTermProposalSigned(Empire empire, DiplomaticTermProposal diplomaticTerm) : base(empire, new object[0])
  {
    this.DiplomaticTermProposal = diplomaticTerm;
  }

  public DiplomaticTermProposal DiplomaticTermProposal { get; set; }

  public override string ToString()
  {
    return this.DiplomaticTermProposal.ToString();
  }
}
