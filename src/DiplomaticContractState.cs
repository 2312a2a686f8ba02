/// <summary>
/// Where a diplomatic contract between two empires is in its negotiation.
/// </summary>
public enum DiplomaticContractState
{
	Undefined,
	Negotiation,
	Proposed,
	Signed,
	Refused,
	Ignored,
	Acknowledged,
	AllianceReview,
	Inactive
}
