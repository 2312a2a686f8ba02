using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Xunit;

// A contract negotiated in the window the diplomacy screen's sector opens, through its term lines.
[Collection("Start")]
public class NegotiationJobTests
{
	[Fact]
	public void AMoneyTermClickedInTheListAndRaisedWithPlusIsReceivedByTheOtherEmpireOnceTheProposalIsAccepted()
	{
		DiplomaticContract contract = null;
		float ourMoney = 0f;
		float theirMoney = 0f;
		bool received = false;
		EconomyJobTests.Play(8, (turn, us) =>
		{
			Empire them = ((Game)Services.GetService<IGameService>().Game).Empires[1];
			Fleet ours = us.GetAgency<DepartmentOfDefense>().Fleets[0];
			NegotiationModalWindow window = (turn > 0) ? DiplomacyJobTests.ClickTheirSector(them) : null;
			if (window == null)
			{
				// Our fleet goes to meet their mothership; neither empire has a system that earns money.
				if (turn > 0 && !ours.Position.IsInMovement)
				{
					Fleet mothership = them.GetAgency<DepartmentOfDefense>().Fleets[0];
					DiplomacyJobTests.MoveToward(ours, ((Game)Services.GetService<IGameService>().Game).Galaxy.GetGameNode(mothership.NodePosition).GalaxyPosition);
				}
				return;
			}

			if (contract == null && window.Contract == null)
			{
				// The gift of money, picked from the window's list of terms.
				TermLine line = window.AvailableTermsTable.GetChildren<TermLine>(false).Find(candidate => candidate.GuiTerm.Name == "MoneyExchange" && candidate.GuiTerm.ApplicationMethod == DiplomaticTerm.ApplicationMethod.ProviderOnly);
				line.SendMessage("OnSelectTermCb", null);
			}
			else if (contract == null)
			{
				// The contract's line holds the term's amount; + raises it and the proposal carries it.
				ContributionTermLine line = Assert.Single(window.ContractTermsTable.GetChildren<ContributionTermLine>(false));
				Assert.Equal(50f, line.CurrentQuantity);
				line.SendMessage("OnQuantityPlusCb", null);
				contract = window.Contract;
				ourMoney = us.GetPropertyValue("EmpireMoney");
				theirMoney = them.GetPropertyValue("EmpireMoney");
				window.SendMessage("OnProposeCb", null);
			}
			else if (contract.State == DiplomaticContractState.Proposed)
			{
				// The other empire's answer, which is the AI's to make.
				OrderChangeDiplomaticContractState answer = new OrderChangeDiplomaticContractState(them.Index);
				answer.ContractGUID = contract.GUID;
				answer.DiplomaticContractNewState = DiplomaticContractState.Signed;
				answer.OptionIndex = 0;
				QuestJobTests.Harness.Post(answer);
			}
			else if (!received)
			{
				Assert.Equal(DiplomaticContractState.Signed, contract.State);
				Assert.Equal(ourMoney - 51f, us.GetPropertyValue("EmpireMoney"));
				Assert.Equal(theirMoney + 51f, them.GetPropertyValue("EmpireMoney"));
				received = true;
			}

			Gui.GuiService.HideWindow(window);
		});

		Assert.True(received);
	}
}
