/*
 * Exposes two public transform slots, a mesh group and a feedback group, with no behaviour of its
 * own.
 */
using UnityEngine;

public class GalaxyFleetActionModule : Cyrotor.Unity.Framework.Behaviour
{
    public Transform MeshGroup;
    public Transform FeedbackGroup;
}
