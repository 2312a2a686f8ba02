using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

/// <summary>
/// The player selected an element of the advanced battle setup (for the tutorial).
/// </summary>
public class EventTutorial_AdvancedBattleSetupElementSelected : EmpireEvent
{
	public EventTutorial_AdvancedBattleSetupElementSelected(Empire empire) : base(empire)
	{
	}
}
