/*
 * Service exposing one event, raised with arguments describing a video quality level change.
 */
using System;
using Cyrotor.Unity.Framework;

public interface IVideoOptionsService : IService
{
	event EventHandler<VideoQualityLevelChangeEventArgs> QualityChange;
}
