// Stand-in for the Unity engine: Texture2D keeps its pixels in memory and writes and reads them as PNG images.
namespace UnityEngine
{
	using System;
	using System.IO;
	using System.IO.Compression;

	public class Texture2D : Texture
	{
		private static readonly byte[] PngSignature = new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 };
		private static Texture2D white;
		private static Texture2D black;

		private Color32[] pixels;

		public Texture2D(int width, int height)
			: this(width, height, TextureFormat.RGBA32, true)
		{
		}

		/// <summary>
		/// mipChain is ignored and no mip levels are kept, unlike Unity, which builds them when it
		/// is true.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipChain)
		{
			this.format = format;
			this.Resize(width, height);
		}

		public static Texture2D whiteTexture
		{
			get
			{
				if (Texture2D.white == null)
				{
					Texture2D.white = Texture2D.Filled(new Color32(255, 255, 255, 255));
				}
				return Texture2D.white;
			}
		}

		public static Texture2D blackTexture
		{
			get
			{
				if (Texture2D.black == null)
				{
					Texture2D.black = Texture2D.Filled(new Color32(0, 0, 0, 255));
				}
				return Texture2D.black;
			}
		}

		public TextureFormat format
		{
			get;
			private set;
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x >= 0 && x < this.width && y >= 0 && y < this.height)
			{
				this.pixels[(y * this.width) + x] = color;
			}
		}

		public Color32[] GetPixels32()
		{
			return (Color32[])this.pixels.Clone();
		}

		public void SetPixels32(Color32[] colors)
		{
			if (colors.Length != this.pixels.Length)
			{
				throw new ArgumentException("Array size must be at least width*height.");
			}
			Array.Copy(colors, this.pixels, colors.Length);
		}

		/// <summary>
		/// Empty in this stub, because the pixel array is read directly. Unity uses Apply to upload
		/// changed pixels to the graphics card.
		/// </summary>
		public void Apply()
		{
		}

		public byte[] EncodeToPNG()
		{
			bool withAlpha = this.format != TextureFormat.RGB24;
			int bytesPerPixel = withAlpha ? 4 : 3;
			int stride = (this.width * bytesPerPixel) + 1;
			byte[] raw = new byte[stride * this.height];
			for (int row = 0; row < this.height; row++)
			{
				// PNG rows run top to bottom, texture rows bottom to top.
				int sourceRow = this.height - 1 - row;
				int offset = row * stride;
				raw[offset++] = 0;
				for (int x = 0; x < this.width; x++)
				{
					Color32 pixel = this.pixels[(sourceRow * this.width) + x];
					raw[offset++] = pixel.r;
					raw[offset++] = pixel.g;
					raw[offset++] = pixel.b;
					if (withAlpha)
					{
						raw[offset++] = pixel.a;
					}
				}
			}
			using (MemoryStream output = new MemoryStream())
			{
				output.Write(Texture2D.PngSignature, 0, Texture2D.PngSignature.Length);
				byte[] header = new byte[13];
				Texture2D.WriteBigEndian(header, 0, this.width);
				Texture2D.WriteBigEndian(header, 4, this.height);
				header[8] = 8;
				header[9] = (byte)(withAlpha ? 6 : 2);
				Texture2D.WriteChunk(output, "IHDR", header);
				using (MemoryStream compressed = new MemoryStream())
				{
					using (ZLibStream zlib = new ZLibStream(compressed, CompressionLevel.Fastest, true))
					{
						zlib.Write(raw, 0, raw.Length);
					}
					Texture2D.WriteChunk(output, "IDAT", compressed.ToArray());
				}
				Texture2D.WriteChunk(output, "IEND", new byte[0]);
				return output.ToArray();
			}
		}

		/// <summary>
		/// Only 8-bit, non-interlaced PNG data in grey, RGB, grey-alpha or RGBA colour is read, and
		/// anything else returns false. Unity also reads JPG data. When it succeeds, the texture's
		/// size and format are replaced by the image's. PNG rows are stored top to bottom, so row 0
		/// of the file fills the texture's top row.
		/// </summary>
		public bool LoadImage(byte[] data)
		{
			if (data == null || data.Length < Texture2D.PngSignature.Length)
			{
				return false;
			}
			for (int index = 0; index < Texture2D.PngSignature.Length; index++)
			{
				if (data[index] != Texture2D.PngSignature[index])
				{
					return false;
				}
			}
			int imageWidth = 0;
			int imageHeight = 0;
			int colorType = -1;
			MemoryStream imageData = new MemoryStream();
			int position = Texture2D.PngSignature.Length;
			while (position + 8 <= data.Length)
			{
				int length = Texture2D.ReadBigEndian(data, position);
				string type = System.Text.Encoding.ASCII.GetString(data, position + 4, 4);
				int body = position + 8;
				if (length < 0 || body + length > data.Length)
				{
					return false;
				}
				if (type == "IHDR")
				{
					imageWidth = Texture2D.ReadBigEndian(data, body);
					imageHeight = Texture2D.ReadBigEndian(data, body + 4);
					if (data[body + 8] != 8 || data[body + 12] != 0)
					{
						return false;
					}
					colorType = data[body + 9];
				}
				else if (type == "IDAT")
				{
					imageData.Write(data, body, length);
				}
				else if (type == "IEND")
				{
					break;
				}
				position = body + length + 4;
			}
			int bytesPerPixel;
			switch (colorType)
			{
			case 0:
				bytesPerPixel = 1;
				break;
			case 2:
				bytesPerPixel = 3;
				break;
			case 4:
				bytesPerPixel = 2;
				break;
			case 6:
				bytesPerPixel = 4;
				break;
			default:
				return false;
			}
			byte[] raw;
			imageData.Position = 0;
			using (ZLibStream zlib = new ZLibStream(imageData, CompressionMode.Decompress))
			using (MemoryStream inflated = new MemoryStream())
			{
				zlib.CopyTo(inflated);
				raw = inflated.ToArray();
			}
			int stride = imageWidth * bytesPerPixel;
			if (raw.Length < (stride + 1) * imageHeight)
			{
				return false;
			}
			this.format = (colorType == 2 || colorType == 0) ? TextureFormat.RGB24 : TextureFormat.RGBA32;
			this.Resize(imageWidth, imageHeight);
			byte[] previous = new byte[stride];
			byte[] current = new byte[stride];
			for (int row = 0; row < imageHeight; row++)
			{
				int offset = row * (stride + 1);
				Texture2D.Unfilter(raw[offset], raw, offset + 1, current, previous, bytesPerPixel);
				int targetRow = imageHeight - 1 - row;
				for (int x = 0; x < imageWidth; x++)
				{
					int index = x * bytesPerPixel;
					Color32 pixel;
					switch (colorType)
					{
					case 0:
						pixel = new Color32(current[index], current[index], current[index], 255);
						break;
					case 2:
						pixel = new Color32(current[index], current[index + 1], current[index + 2], 255);
						break;
					case 4:
						pixel = new Color32(current[index], current[index], current[index], current[index + 1]);
						break;
					default:
						pixel = new Color32(current[index], current[index + 1], current[index + 2], current[index + 3]);
						break;
					}
					this.pixels[(targetRow * imageWidth) + x] = pixel;
				}
				byte[] swap = previous;
				previous = current;
				current = swap;
			}
			return true;
		}

		private static Texture2D Filled(Color32 color)
		{
			Texture2D texture = new Texture2D(4, 4);
			for (int index = 0; index < texture.pixels.Length; index++)
			{
				texture.pixels[index] = color;
			}
			return texture;
		}

		private void Resize(int width, int height)
		{
			this.width = width;
			this.height = height;
			this.pixels = new Color32[width * height];
		}

		private static void Unfilter(byte filter, byte[] source, int offset, byte[] current, byte[] previous, int bytesPerPixel)
		{
			for (int index = 0; index < current.Length; index++)
			{
				int left = (index >= bytesPerPixel) ? current[index - bytesPerPixel] : 0;
				int up = previous[index];
				int upLeft = (index >= bytesPerPixel) ? previous[index - bytesPerPixel] : 0;
				int predictor;
				switch (filter)
				{
				case 1:
					predictor = left;
					break;
				case 2:
					predictor = up;
					break;
				case 3:
					predictor = (left + up) / 2;
					break;
				case 4:
					int estimate = left + up - upLeft;
					int distanceLeft = Math.Abs(estimate - left);
					int distanceUp = Math.Abs(estimate - up);
					int distanceUpLeft = Math.Abs(estimate - upLeft);
					predictor = (distanceLeft <= distanceUp && distanceLeft <= distanceUpLeft) ? left : ((distanceUp <= distanceUpLeft) ? up : upLeft);
					break;
				default:
					predictor = 0;
					break;
				}
				current[index] = (byte)(source[offset + index] + predictor);
			}
		}

		private static void WriteChunk(Stream output, string type, byte[] body)
		{
			byte[] typeBytes = System.Text.Encoding.ASCII.GetBytes(type);
			byte[] lengthBytes = new byte[4];
			Texture2D.WriteBigEndian(lengthBytes, 0, body.Length);
			output.Write(lengthBytes, 0, 4);
			output.Write(typeBytes, 0, 4);
			output.Write(body, 0, body.Length);
			uint crc = Texture2D.UpdateCrc(0xFFFFFFFFu, typeBytes);
			crc = Texture2D.UpdateCrc(crc, body) ^ 0xFFFFFFFFu;
			byte[] crcBytes = new byte[4];
			Texture2D.WriteBigEndian(crcBytes, 0, (int)crc);
			output.Write(crcBytes, 0, 4);
		}

		private static uint UpdateCrc(uint crc, byte[] bytes)
		{
			foreach (byte value in bytes)
			{
				crc ^= value;
				for (int bit = 0; bit < 8; bit++)
				{
					crc = ((crc & 1u) != 0u) ? (0xEDB88320u ^ (crc >> 1)) : (crc >> 1);
				}
			}
			return crc;
		}

		private static void WriteBigEndian(byte[] buffer, int offset, int value)
		{
			buffer[offset] = (byte)(value >> 24);
			buffer[offset + 1] = (byte)(value >> 16);
			buffer[offset + 2] = (byte)(value >> 8);
			buffer[offset + 3] = (byte)value;
		}

		private static int ReadBigEndian(byte[] buffer, int offset)
		{
			return (buffer[offset] << 24) | (buffer[offset + 1] << 16) | (buffer[offset + 2] << 8) | buffer[offset + 3];
		}
	}
}
