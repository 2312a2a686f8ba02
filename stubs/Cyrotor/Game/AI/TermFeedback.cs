// Stand-in for the AI module's feedback on one diplomatic term: the term's name and the AI's score for it, packed for orders.
namespace Cyrotor.AI.Common.DataStructure
{
	using System.IO;

	public class TermFeedback
	{
		public string Name { get; set; }

		public float Score { get; set; }

		public static void Pack(TermFeedback termFeedback, BinaryWriter writer)
		{
			writer.Write(termFeedback.Name ?? string.Empty);
			writer.Write(termFeedback.Score);
		}

		public static TermFeedback Unpack(BinaryReader reader)
		{
			TermFeedback termFeedback = new TermFeedback();
			termFeedback.Name = reader.ReadString();
			termFeedback.Score = reader.ReadSingle();
			return termFeedback;
		}
	}
}
