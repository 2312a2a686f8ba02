/*
 * Supplies the label window with the probes the culling service reports as visible, an empty list
 * when it reports none, and Probe as the labelled entity type.
 */
using System;
using System.Collections.Generic;

public class ProbeLabelsWindow : VisibleEntityLabelsWindow
{
    // Methods
    protected override List<IGalaxyEntityWithCulling> GetVisibleEntities()
    {
        List<IGalaxyEntityWithCulling> list;
        if (this.galaxyEntityCullingService.TryGetVisibleEntities<GalaxyProbe>(out list))
        {
            return list;
        }
        return new List<IGalaxyEntityWithCulling>();
    }

    // Properties
    protected override Type EntityType
    {
        get
        {
            return typeof(Probe);
        }
    }
}
