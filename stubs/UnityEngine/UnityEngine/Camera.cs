// Stand-in for the Unity engine: Camera keeps its view settings and projects points with a perspective view for real; it draws nothing.
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		private float fieldOfViewValue = 60f;
		private float nearClipPlaneValue = 0.3f;

		/// <summary>
		/// Settable here; in Unity it is read-only and gives the camera now rendering.
		/// </summary>
		public static Camera current
		{
			get;
			set;
		}

		public float fieldOfView
		{
			get
			{
				return this.fieldOfViewValue;
			}
			set
			{
				this.fieldOfViewValue = value;
			}
		}

		public float nearClipPlane
		{
			get
			{
				return this.nearClipPlaneValue;
			}
			set
			{
				this.nearClipPlaneValue = value;
			}
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 local = this.transform.InverseTransformPoint(position);
			float tangent = Mathf.Tan(this.fieldOfViewValue * 0.5f * Mathf.Deg2Rad);
			// Uses the whole screen's aspect and size; Unity uses the camera's pixel rect.
			float aspect = (float)Screen.width / (float)Screen.height;
			float depth = (local.z != 0f) ? local.z : Mathf.Epsilon;
			float viewportX = (local.x / (depth * tangent * aspect)) * 0.5f + 0.5f;
			float viewportY = (local.y / (depth * tangent)) * 0.5f + 0.5f;
			return new Vector3(viewportX * Screen.width, viewportY * Screen.height, local.z);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			float tangent = Mathf.Tan(this.fieldOfViewValue * 0.5f * Mathf.Deg2Rad);
			float aspect = (float)Screen.width / (float)Screen.height;
			float viewportX = (position.x / Screen.width * 2f) - 1f;
			float viewportY = (position.y / Screen.height * 2f) - 1f;
			Vector3 localDirection = new Vector3(viewportX * tangent * aspect, viewportY * tangent, 1f);
			Vector3 origin = this.transform.TransformPoint(localDirection * this.nearClipPlaneValue);
			return new Ray(origin, origin - this.transform.position);
		}
	}
}
