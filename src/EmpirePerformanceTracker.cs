using Cyrotor.Unity.Framework;

/// <summary>
/// A measure of an empire's performance shown around a victory condition; its look comes from the
/// gui element of the same name.
/// </summary>
public class EmpirePerformanceTracker : DatatableElement
{
}
