/*
 * Carries one empire's score for one option of a diplomatic contract, with free-text notes, the
 * terms it scored, and whether it found other terms and what those score. Pack and Unpack walk the
 * fields in one fixed order, so both must change together.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// An AI empire's evaluation of a diplomatic contract option, and the terms it suggests instead.
/// </summary>
public class OrderDiplomaticContractAIEvaluation : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderDiplomaticContractAIEvaluation";

	public OrderDiplomaticContractAIEvaluation(int empireIndex)
	{
		this.EmpireIndex = empireIndex;
	}

	public int EmpireIndex { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderDiplomaticContractAIEvaluation.AuthenticationPath;
		}
	}

	public int EmpireWhichEvaluatesIndex { get; set; }

	public GameEntityGUID ContractGUID { get; set; }

	public int OptionIndex { get; set; }

	public float Evaluation { get; set; }

	public string EvaluationAnnotations { get; set; }

	public StaticString[] EvaluatedTerms { get; set; }

	public bool SuggestTermsSuccess { get; set; }

	public float SuggestedTermsEvaluation { get; set; }

	public StaticString[] SuggestedTerms { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EmpireIndex);
		writer.Write(this.EmpireWhichEvaluatesIndex);
		writer.Write((ulong)this.ContractGUID);
		writer.Write(this.OptionIndex);
		writer.Write(this.Evaluation);
		// A null note is written as an empty string, so it comes back empty, not null.
		writer.Write(this.EvaluationAnnotations ?? string.Empty);
		// A null array is written with length -1 so Unpack can give back null, while an empty
		// array writes 0 and comes back empty. For example, two terms write 2, then two strings.
		writer.Write((this.EvaluatedTerms != null) ? this.EvaluatedTerms.Length : -1);
		for (int index = 0; this.EvaluatedTerms != null && index < this.EvaluatedTerms.Length; index++)
		{
			// A null or empty term is written as an empty string, which keeps the element count
			// intact.
			writer.Write(StaticString.IsNullOrEmpty(this.EvaluatedTerms[index]) ? string.Empty : this.EvaluatedTerms[index].ToString());
		}
		// The suggestion fields follow the evaluated terms, and the suggested list uses the same
		// -1 rule for null.
		writer.Write(this.SuggestTermsSuccess);
		writer.Write(this.SuggestedTermsEvaluation);
		writer.Write((this.SuggestedTerms != null) ? this.SuggestedTerms.Length : -1);
		for (int index = 0; this.SuggestedTerms != null && index < this.SuggestedTerms.Length; index++)
		{
			writer.Write(StaticString.IsNullOrEmpty(this.SuggestedTerms[index]) ? string.Empty : this.SuggestedTerms[index].ToString());
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EmpireIndex = reader.ReadInt32();
		this.EmpireWhichEvaluatesIndex = reader.ReadInt32();
		this.ContractGUID = reader.ReadUInt64();
		this.OptionIndex = reader.ReadInt32();
		this.Evaluation = reader.ReadSingle();
		this.EvaluationAnnotations = reader.ReadString();
		int evaluatedTermsLength = reader.ReadInt32();
		// Length -1 restores null, and the loop below then runs no times.
		this.EvaluatedTerms = (evaluatedTermsLength >= 0) ? new StaticString[evaluatedTermsLength] : null;
		for (int index = 0; index < evaluatedTermsLength; index++)
		{
			this.EvaluatedTerms[index] = reader.ReadString();
		}
		this.SuggestTermsSuccess = reader.ReadBoolean();
		this.SuggestedTermsEvaluation = reader.ReadSingle();
		int suggestedTermsLength = reader.ReadInt32();
		this.SuggestedTerms = (suggestedTermsLength >= 0) ? new StaticString[suggestedTermsLength] : null;
		for (int index = 0; index < suggestedTermsLength; index++)
		{
			this.SuggestedTerms[index] = reader.ReadString();
		}
	}
}
