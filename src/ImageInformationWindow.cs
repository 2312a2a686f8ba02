/*
 * Debug window that lists up to five of the largest visible textures under the hovered element. It
 * is enabled by a preference read at load and sizes itself to the list.
 */
using Cyrotor.Unity.Framework;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class ImageInformationWindow : GuiWindow
{
	public AgePrimitiveLabel Label;

	private bool isVisible;

	private AgeTransform lastOverrolledTransform;

	private StringBuilder stringBuilder = new StringBuilder();

	private List<Texture2D> textureCache = new List<Texture2D>();

	protected override IEnumerator Load()
	{
		yield return base.Load();
		// The preference is read once here, so changing it later does not affect this window.
		isVisible = Cyrotor.Unity.Framework.Application.Preferences.EnableImageDebug;
		base.Visible = false;
	}

	private void Update()
	{
		if (!isVisible)
		{
			return;
		}
		AgeTransform overrolledTransform = AgeManager.Instance.OverrolledTransform;
		// Work happens only when the hovered transform changes; otherwise the previous list stays
		// as it is.
		if (!(overrolledTransform == lastOverrolledTransform))
		{
			lastOverrolledTransform = overrolledTransform;
			if (overrolledTransform == null)
			{
				base.Visible = false;
				return;
			}
			AgePrimitiveImage[] componentsInChildren = overrolledTransform.GetComponentsInChildren<AgePrimitiveImage>();
			if (componentsInChildren == null || componentsInChildren.Length == 0)
			{
				base.Visible = false;
				return;
			}
			textureCache.Clear();
			for (int i = 0; i < componentsInChildren.Length; i++)
			{
				if (!componentsInChildren[i].Visible)
				{
					continue;
				}
				Texture2D image = componentsInChildren[i].Image;
				if (!(image == null))
				{
					int area = image.width * image.height;
					// Textures below 100 pixels in area are skipped: 10x10 passes and 9x11 does
					// not.
					if (area >= 100 && !textureCache.Contains(image))
					{
						// Later images are weighted upward: a 20x10 texture at index 3 counts as
						// 200 × 1.3 = 260. This value is compared with the plain area of textures
						// already held.
						area = (int)((float)area * (1f + 0.1f * (float)i));
						// While fewer than five are held, slot 4 is past the end and the image is
						// appended. Once five are held, the scan goes from slot 4 down and
						// replaces the first texture with a smaller area.
						for (int slot = 4; slot >= 0; slot--)
						{
							if (slot >= textureCache.Count)
							{
								textureCache.Add(image);
								break;
							}
							int cachedArea = textureCache[slot].width * textureCache[slot].height;
							if (area > cachedArea)
							{
								textureCache[slot] = image;
								break;
							}
						}
					}
				}
			}
			if (textureCache.Count == 0)
			{
				base.Visible = false;
				return;
			}
			stringBuilder.Length = 0;
			float maxWidth = 0f;
			for (int j = 0; j < textureCache.Count; j++)
			{
				Texture2D texture = textureCache[j];
				string text = string.Format("{0} ({1}x{2})", texture.name, texture.width, texture.height);
				float width = Label.Font.ComputeTextWidth(text, Label.UsedSize, Label.ForceCaps, true);
				maxWidth = Mathf.Max(maxWidth, width);
				stringBuilder.AppendLine(text);
			}
			base.Visible = true;
			Label.Text = stringBuilder.ToString();
			// 12 pixels of padding are added around the widest line and the label height.
			base.AgeTransform.Width = maxWidth + 12f;
			base.AgeTransform.Height = Label.AgeTransform.Height + 12f;
		}
	}
}
