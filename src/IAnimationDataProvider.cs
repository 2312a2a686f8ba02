// The game's source of animation data for animated portraits (a screen that tells a portrait what to play).
using System;
using System.Collections.Generic;

public interface IAnimationDataProvider
{
	event Action OnAnimationDataChanged;

	IEnumerable<AnimationData> GetAnimationDatas(IAnimationDataReceiver receiver);
}
