// Stand-in for the Unity engine: Transform keeps its parent, children and local position, rotation and scale in memory, and computes world values.
namespace UnityEngine
{
	using System.Collections;
	using System.Collections.Generic;

	public class Transform : Component, IEnumerable
	{
		private Transform parentTransform;
		private List<Transform> children = new List<Transform>();
		private Vector3 localPositionValue = Vector3.zero;
		private Quaternion localRotationValue = Quaternion.identity;
		private Vector3 localScaleValue = Vector3.one;

		public Transform parent
		{
			get
			{
				return this.parentTransform;
			}
			set
			{
				this.SetParent(value, true);
			}
		}

		public int childCount
		{
			get
			{
				return this.children.Count;
			}
		}

		public Vector3 localPosition
		{
			get
			{
				return this.localPositionValue;
			}
			set
			{
				this.localPositionValue = value;
			}
		}

		public Quaternion localRotation
		{
			get
			{
				return this.localRotationValue;
			}
			set
			{
				this.localRotationValue = value;
			}
		}

		public Vector3 localScale
		{
			get
			{
				return this.localScaleValue;
			}
			set
			{
				this.localScaleValue = value;
			}
		}

		public Vector3 localEulerAngles
		{
			get
			{
				return this.localRotationValue.eulerAngles;
			}
			set
			{
				this.localRotationValue = Quaternion.Euler(value);
			}
		}

		public Vector3 position
		{
			get
			{
				return (this.parentTransform != null) ? this.parentTransform.TransformPoint(this.localPositionValue) : this.localPositionValue;
			}
			set
			{
				this.localPositionValue = (this.parentTransform != null) ? this.parentTransform.InverseTransformPoint(value) : value;
			}
		}

		public Quaternion rotation
		{
			get
			{
				return (this.parentTransform != null) ? (this.parentTransform.rotation * this.localRotationValue) : this.localRotationValue;
			}
			set
			{
				this.localRotationValue = (this.parentTransform != null) ? (Quaternion.Inverse(this.parentTransform.rotation) * value) : value;
			}
		}

		public Vector3 eulerAngles
		{
			get
			{
				return this.rotation.eulerAngles;
			}
			set
			{
				this.rotation = Quaternion.Euler(value);
			}
		}

		public Vector3 lossyScale
		{
			get
			{
				return (this.parentTransform != null) ? Vector3.Scale(this.parentTransform.lossyScale, this.localScaleValue) : this.localScaleValue;
			}
		}

		public Vector3 forward
		{
			get
			{
				return this.rotation * Vector3.forward;
			}
			set
			{
				this.rotation = Quaternion.LookRotation(value);
			}
		}

		public Vector3 up
		{
			get
			{
				return this.rotation * Vector3.up;
			}
			set
			{
				this.rotation = Quaternion.FromToRotation(Vector3.up, value);
			}
		}

		public Vector3 right
		{
			get
			{
				return this.rotation * Vector3.right;
			}
			set
			{
				this.rotation = Quaternion.FromToRotation(Vector3.right, value);
			}
		}

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 local = Matrix4x4.TRS(this.localPositionValue, this.localRotationValue, this.localScaleValue);
				return (this.parentTransform != null) ? (this.parentTransform.localToWorldMatrix * local) : local;
			}
		}

		public Matrix4x4 worldToLocalMatrix
		{
			get
			{
				return this.localToWorldMatrix.inverse;
			}
		}

		public void SetParent(Transform parent)
		{
			this.SetParent(parent, true);
		}

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (parent == this.parentTransform)
			{
				return;
			}
			Vector3 worldPosition = this.position;
			Quaternion worldRotation = this.rotation;
			Vector3 worldScale = this.lossyScale;
			if (this.parentTransform != null)
			{
				this.parentTransform.children.Remove(this);
			}
			this.parentTransform = parent;
			if (parent != null)
			{
				parent.children.Add(this);
			}
			if (worldPositionStays)
			{
				this.position = worldPosition;
				this.rotation = worldRotation;
				Vector3 parentScale = (parent != null) ? parent.lossyScale : Vector3.one;
				this.localScaleValue = new Vector3(Transform.Divide(worldScale.x, parentScale.x), Transform.Divide(worldScale.y, parentScale.y), Transform.Divide(worldScale.z, parentScale.z));
			}
		}

		public Transform GetChild(int index)
		{
			return this.children[index];
		}

		/// <summary>
		/// For a transform with no parent, this returns without reordering anything. Unity instead
		/// reorders root objects among the scene's roots.
		/// </summary>
		public void SetSiblingIndex(int index)
		{
			if (this.parentTransform == null)
			{
				return;
			}
			List<Transform> siblings = this.parentTransform.children;
			siblings.Remove(this);
			siblings.Insert(Mathf.Clamp(index, 0, siblings.Count), this);
		}

		public void DetachChildren()
		{
			foreach (Transform child in this.children.ToArray())
			{
				child.SetParent(null, true);
			}
		}

		public Transform Find(string name)
		{
			Transform current = this;
			foreach (string part in name.Split('/'))
			{
				Transform found = null;
				foreach (Transform child in current.children)
				{
					if (child.name == part)
					{
						found = child;
						break;
					}
				}
				if (found == null)
				{
					return null;
				}
				current = found;
			}
			return current;
		}

		public Transform FindChild(string name)
		{
			return this.Find(name);
		}

		public Vector3 TransformPoint(Vector3 position)
		{
			return this.localToWorldMatrix.MultiplyPoint3x4(position);
		}

		public Vector3 InverseTransformPoint(Vector3 position)
		{
			return this.worldToLocalMatrix.MultiplyPoint3x4(position);
		}

		public Vector3 TransformVector(Vector3 vector)
		{
			return this.localToWorldMatrix.MultiplyVector(vector);
		}

		public void LookAt(Transform target, Vector3 worldUp)
		{
			// A null target throws here, because target.position is read. Unity checks the target
			// first and does nothing when it is null.
			this.LookAt(target.position, worldUp);
		}

		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 direction = worldPosition - this.position;
			if (direction.sqrMagnitude > 0f)
			{
				this.rotation = Quaternion.LookRotation(direction, worldUp);
			}
		}

		public void Rotate(Vector3 eulerAngles)
		{
			this.localRotationValue = this.localRotationValue * Quaternion.Euler(eulerAngles);
		}

		/// <summary>
		/// Enumerates a copy taken when the call is made, so adding or removing children during the
		/// loop doesn't change what is visited. Unity's enumerator reads the live child list by
		/// index.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return this.children.ToArray().GetEnumerator();
		}

		internal Transform[] GetChildrenCopy()
		{
			return this.children.ToArray();
		}

		internal void ResetHierarchy()
		{
			this.parentTransform = null;
			this.children = new List<Transform>();
		}

		private static float Divide(float value, float divisor)
		{
			return (divisor != 0f) ? (value / divisor) : value;
		}
	}
}
