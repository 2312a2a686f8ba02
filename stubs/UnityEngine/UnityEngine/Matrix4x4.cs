// Stand-in for the Unity engine: Matrix4x4, a column-major 4x4 float matrix computed for real.
namespace UnityEngine
{
	using System;

	[Serializable]
	public struct Matrix4x4
	{
		public float m00;
		public float m10;
		public float m20;
		public float m30;
		public float m01;
		public float m11;
		public float m21;
		public float m31;
		public float m02;
		public float m12;
		public float m22;
		public float m32;
		public float m03;
		public float m13;
		public float m23;
		public float m33;

		public static Matrix4x4 identity
		{
			get
			{
				Matrix4x4 result = default(Matrix4x4);
				result.m00 = 1f;
				result.m11 = 1f;
				result.m22 = 1f;
				result.m33 = 1f;
				return result;
			}
		}

		public float this[int row, int column]
		{
			get
			{
				return this[row + (column * 4)];
			}
			set
			{
				this[row + (column * 4)] = value;
			}
		}

		public float this[int index]
		{
			get
			{
				switch (index)
				{
				case 0: return this.m00;
				case 1: return this.m10;
				case 2: return this.m20;
				case 3: return this.m30;
				case 4: return this.m01;
				case 5: return this.m11;
				case 6: return this.m21;
				case 7: return this.m31;
				case 8: return this.m02;
				case 9: return this.m12;
				case 10: return this.m22;
				case 11: return this.m32;
				case 12: return this.m03;
				case 13: return this.m13;
				case 14: return this.m23;
				case 15: return this.m33;
				default: throw new IndexOutOfRangeException("Invalid matrix index.");
				}
			}
			set
			{
				switch (index)
				{
				case 0: this.m00 = value; break;
				case 1: this.m10 = value; break;
				case 2: this.m20 = value; break;
				case 3: this.m30 = value; break;
				case 4: this.m01 = value; break;
				case 5: this.m11 = value; break;
				case 6: this.m21 = value; break;
				case 7: this.m31 = value; break;
				case 8: this.m02 = value; break;
				case 9: this.m12 = value; break;
				case 10: this.m22 = value; break;
				case 11: this.m32 = value; break;
				case 12: this.m03 = value; break;
				case 13: this.m13 = value; break;
				case 14: this.m23 = value; break;
				case 15: this.m33 = value; break;
				default: throw new IndexOutOfRangeException("Invalid matrix index.");
				}
			}
		}

		public Matrix4x4 inverse
		{
			get
			{
				return Matrix4x4.Inverse(this);
			}
		}

		public static Matrix4x4 TRS(Vector3 position, Quaternion rotation, Vector3 scale)
		{
			Vector3 xAxis = rotation * new Vector3(scale.x, 0f, 0f);
			Vector3 yAxis = rotation * new Vector3(0f, scale.y, 0f);
			Vector3 zAxis = rotation * new Vector3(0f, 0f, scale.z);
			Matrix4x4 result = Matrix4x4.identity;
			result.SetColumn(0, new Vector4(xAxis.x, xAxis.y, xAxis.z, 0f));
			result.SetColumn(1, new Vector4(yAxis.x, yAxis.y, yAxis.z, 0f));
			result.SetColumn(2, new Vector4(zAxis.x, zAxis.y, zAxis.z, 0f));
			result.SetColumn(3, new Vector4(position.x, position.y, position.z, 1f));
			return result;
		}

		public static Matrix4x4 Inverse(Matrix4x4 m)
		{
			float[] a = new float[16];
			for (int index = 0; index < 16; index++)
			{
				a[index] = m[index];
			}
			float[] inv = new float[16];
			inv[0] = a[5] * a[10] * a[15] - a[5] * a[11] * a[14] - a[9] * a[6] * a[15] + a[9] * a[7] * a[14] + a[13] * a[6] * a[11] - a[13] * a[7] * a[10];
			inv[4] = -a[4] * a[10] * a[15] + a[4] * a[11] * a[14] + a[8] * a[6] * a[15] - a[8] * a[7] * a[14] - a[12] * a[6] * a[11] + a[12] * a[7] * a[10];
			inv[8] = a[4] * a[9] * a[15] - a[4] * a[11] * a[13] - a[8] * a[5] * a[15] + a[8] * a[7] * a[13] + a[12] * a[5] * a[11] - a[12] * a[7] * a[9];
			inv[12] = -a[4] * a[9] * a[14] + a[4] * a[10] * a[13] + a[8] * a[5] * a[14] - a[8] * a[6] * a[13] - a[12] * a[5] * a[10] + a[12] * a[6] * a[9];
			inv[1] = -a[1] * a[10] * a[15] + a[1] * a[11] * a[14] + a[9] * a[2] * a[15] - a[9] * a[3] * a[14] - a[13] * a[2] * a[11] + a[13] * a[3] * a[10];
			inv[5] = a[0] * a[10] * a[15] - a[0] * a[11] * a[14] - a[8] * a[2] * a[15] + a[8] * a[3] * a[14] + a[12] * a[2] * a[11] - a[12] * a[3] * a[10];
			inv[9] = -a[0] * a[9] * a[15] + a[0] * a[11] * a[13] + a[8] * a[1] * a[15] - a[8] * a[3] * a[13] - a[12] * a[1] * a[11] + a[12] * a[3] * a[9];
			inv[13] = a[0] * a[9] * a[14] - a[0] * a[10] * a[13] - a[8] * a[1] * a[14] + a[8] * a[2] * a[13] + a[12] * a[1] * a[10] - a[12] * a[2] * a[9];
			inv[2] = a[1] * a[6] * a[15] - a[1] * a[7] * a[14] - a[5] * a[2] * a[15] + a[5] * a[3] * a[14] + a[13] * a[2] * a[7] - a[13] * a[3] * a[6];
			inv[6] = -a[0] * a[6] * a[15] + a[0] * a[7] * a[14] + a[4] * a[2] * a[15] - a[4] * a[3] * a[14] - a[12] * a[2] * a[7] + a[12] * a[3] * a[6];
			inv[10] = a[0] * a[5] * a[15] - a[0] * a[7] * a[13] - a[4] * a[1] * a[15] + a[4] * a[3] * a[13] + a[12] * a[1] * a[7] - a[12] * a[3] * a[5];
			inv[14] = -a[0] * a[5] * a[14] + a[0] * a[6] * a[13] + a[4] * a[1] * a[14] - a[4] * a[2] * a[13] - a[12] * a[1] * a[6] + a[12] * a[2] * a[5];
			inv[3] = -a[1] * a[6] * a[11] + a[1] * a[7] * a[10] + a[5] * a[2] * a[11] - a[5] * a[3] * a[10] - a[9] * a[2] * a[7] + a[9] * a[3] * a[6];
			inv[7] = a[0] * a[6] * a[11] - a[0] * a[7] * a[10] - a[4] * a[2] * a[11] + a[4] * a[3] * a[10] + a[8] * a[2] * a[7] - a[8] * a[3] * a[6];
			inv[11] = -a[0] * a[5] * a[11] + a[0] * a[7] * a[9] + a[4] * a[1] * a[11] - a[4] * a[3] * a[9] - a[8] * a[1] * a[7] + a[8] * a[3] * a[5];
			inv[15] = a[0] * a[5] * a[10] - a[0] * a[6] * a[9] - a[4] * a[1] * a[10] + a[4] * a[2] * a[9] + a[8] * a[1] * a[6] - a[8] * a[2] * a[5];
			float determinant = a[0] * inv[0] + a[1] * inv[4] + a[2] * inv[8] + a[3] * inv[12];
			if (determinant == 0f)
			{
				return default(Matrix4x4);
			}
			Matrix4x4 result = default(Matrix4x4);
			for (int index = 0; index < 16; index++)
			{
				result[index] = inv[index] / determinant;
			}
			return result;
		}

		public Vector4 GetColumn(int index)
		{
			return new Vector4(this[0, index], this[1, index], this[2, index], this[3, index]);
		}

		public Vector4 GetRow(int index)
		{
			return new Vector4(this[index, 0], this[index, 1], this[index, 2], this[index, 3]);
		}

		public void SetColumn(int index, Vector4 column)
		{
			this[0, index] = column.x;
			this[1, index] = column.y;
			this[2, index] = column.z;
			this[3, index] = column.w;
		}

		public void SetRow(int index, Vector4 row)
		{
			this[index, 0] = row.x;
			this[index, 1] = row.y;
			this[index, 2] = row.z;
			this[index, 3] = row.w;
		}

		public Vector3 MultiplyPoint(Vector3 point)
		{
			Vector3 result;
			result.x = (this.m00 * point.x) + (this.m01 * point.y) + (this.m02 * point.z) + this.m03;
			result.y = (this.m10 * point.x) + (this.m11 * point.y) + (this.m12 * point.z) + this.m13;
			result.z = (this.m20 * point.x) + (this.m21 * point.y) + (this.m22 * point.z) + this.m23;
			float w = (this.m30 * point.x) + (this.m31 * point.y) + (this.m32 * point.z) + this.m33;
			// When w is 0 this stub returns the x, y and z sums undivided, where Unity's
			// MultiplyPoint divides by w every time and so gives infinite or NaN components.
			if (w != 0f && w != 1f)
			{
				result /= w;
			}
			return result;
		}

		public Vector3 MultiplyPoint3x4(Vector3 point)
		{
			Vector3 result;
			result.x = (this.m00 * point.x) + (this.m01 * point.y) + (this.m02 * point.z) + this.m03;
			result.y = (this.m10 * point.x) + (this.m11 * point.y) + (this.m12 * point.z) + this.m13;
			result.z = (this.m20 * point.x) + (this.m21 * point.y) + (this.m22 * point.z) + this.m23;
			return result;
		}

		public Vector3 MultiplyVector(Vector3 vector)
		{
			Vector3 result;
			result.x = (this.m00 * vector.x) + (this.m01 * vector.y) + (this.m02 * vector.z);
			result.y = (this.m10 * vector.x) + (this.m11 * vector.y) + (this.m12 * vector.z);
			result.z = (this.m20 * vector.x) + (this.m21 * vector.y) + (this.m22 * vector.z);
			return result;
		}

		public static Matrix4x4 operator *(Matrix4x4 lhs, Matrix4x4 rhs)
		{
			Matrix4x4 result = default(Matrix4x4);
			for (int row = 0; row < 4; row++)
			{
				for (int column = 0; column < 4; column++)
				{
					float sum = 0f;
					for (int index = 0; index < 4; index++)
					{
						sum += lhs[row, index] * rhs[index, column];
					}
					result[row, column] = sum;
				}
			}
			return result;
		}

		public static Vector4 operator *(Matrix4x4 lhs, Vector4 vector)
		{
			Vector4 result;
			result.x = (lhs.m00 * vector.x) + (lhs.m01 * vector.y) + (lhs.m02 * vector.z) + (lhs.m03 * vector.w);
			result.y = (lhs.m10 * vector.x) + (lhs.m11 * vector.y) + (lhs.m12 * vector.z) + (lhs.m13 * vector.w);
			result.z = (lhs.m20 * vector.x) + (lhs.m21 * vector.y) + (lhs.m22 * vector.z) + (lhs.m23 * vector.w);
			result.w = (lhs.m30 * vector.x) + (lhs.m31 * vector.y) + (lhs.m32 * vector.z) + (lhs.m33 * vector.w);
			return result;
		}
	}
}
