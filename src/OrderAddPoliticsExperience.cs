/*
 * Grants an integer experience gain to a named politics entry for one empire. The empire index
 * travels in the base order; Pack writes the name and then the Int32 gain, and Unpack reads them
 * in that order. ToString labels the gain as Experience, for example "<base>; PoliticsName:P,
 * Experience:5".
 */
using System.IO;
using Cyrotor;

public class OrderAddPoliticsExperience : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfDomesticAffairs/OrderAddPoliticsExperience";

	public OrderAddPoliticsExperience(int empireIndex, StaticString politicsName, int experience) : base(empireIndex)
	{
		this.PoliticsName = politicsName;
		this.ExperienceGain = experience;
	}

	public override StaticString Path
	{
		get
		{
			return OrderAddPoliticsExperience.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.GameClientToModel)]
	public StaticString PoliticsName { get; private set; }

	[Order.Flow(Order.Control.GameClientToModel)]
	public int ExperienceGain { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.PoliticsName);
		writer.Write(this.ExperienceGain);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.PoliticsName = reader.ReadString();
		this.ExperienceGain = reader.ReadInt32();
	}

	public override string ToString()
	{
		return string.Format("{0}; PoliticsName:{1}, Experience:{2}", base.ToString(), this.PoliticsName, this.ExperienceGain);
	}
}
