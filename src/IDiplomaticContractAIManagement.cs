using Cyrotor;

/// <summary>
/// What an AI empire makes of a diplomatic contract option, and the terms it would rather have.
/// </summary>
public interface IDiplomaticContractAIManagement
{
	void Evaluate(Empire empireWhichEvaluates, int optionIndex, float evaluation, string evaluationAnnotations, StaticString[] evaluatedTerms, bool suggestTermsSuccess, float suggestedTermsEvaluation, StaticString[] suggestedTerms);
}
