// Stand-in for the view technique's shader value driven by the view layer: keeps the parameter name and its current value.
using UnityEngine;

public class LayerDependantShaderValueController : MonoBehaviour
{
	public string ShaderParamName;

	public Vector4 CurrentValue;
}
