/*
 * Returns a Texture2D chosen by a StaticString size.
 */
using UnityEngine;

public interface IImageProvider
{
	Texture2D GetImage(Cyrotor.StaticString size);
}
