/*
 * Captures a colonized star system through influence, reusing the owner-swap order unchanged
 * except for its path.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderCaptureStarSystemWithInfluence : OrderSwapColonizedStarSystemOwner
{
    /// <summary>
    /// Uses newOwner as both the actual and the displayed owner and passes all four flags as false.
    /// </summary>
    public OrderCaptureStarSystemWithInfluence(int empireIndex, ColonizedStarSystem colonizedStarSystem, Empire newOwner)
        : base(empireIndex, colonizedStarSystem, newOwner, newOwner, false, false, false, false)
    {
    }

    public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderCaptureStarSystemWithInfluence";

    public override StaticString Path { get { return AuthenticationPath; } }
}
