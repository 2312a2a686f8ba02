// The game's planet label in the scan view of the star system management screen.
public class PlanetLabel_SystemManagementScanView : PlanetLabel
{
}
