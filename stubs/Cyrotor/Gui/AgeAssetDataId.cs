// Stand-in for the framework's GUI: the id of a loaded GUI asset.
public struct AgeAssetDataId
{
	public static readonly AgeAssetDataId Invalid = new AgeAssetDataId(-1);

	public AgeAssetDataId(int value)
	{
		this.Value = value;
	}

	public int Value { get; private set; }

	public bool IsValid
	{
		get
		{
			return this.Value >= 0;
		}
	}
}
