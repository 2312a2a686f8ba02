/*
 * Holds a quadrant's data entry and builds two property names from its Name on first access. For a
 * Name such as "Foo", the names are "FooActualStageNumber" and "FooVirtualStageNumber".
 */
using Cyrotor;
using Cyrotor.Unity.Framework;

public class TechnologyQuadrantDefinition : DatatableElement
{
    private StaticString actualStageNumberPropertyName = StaticString.Empty;
    private StaticString virtualStageNumberPropertyName = StaticString.Empty;

    public TechnologyQuadrantDefinition()
    {
    }

    public StaticString ActualStageNumberPropertyName
    {
        get
        {
            // StaticString.Empty marks "not built yet". Name must be set before the first read,
            // because the result is cached and never rebuilt.
            if (this.actualStageNumberPropertyName == StaticString.Empty)
            {
                this.actualStageNumberPropertyName = (StaticString)string.Format("{0}ActualStageNumber", Name);
            }
            return this.actualStageNumberPropertyName;
        }
    }

    public StaticString VirtualStageNumberPropertyName
    {
        get
        {
            // Same caching pattern as the actual stage number, with its own field.
            if (this.virtualStageNumberPropertyName == StaticString.Empty)
            {
                this.virtualStageNumberPropertyName = (StaticString)string.Format("{0}VirtualStageNumber", Name);
            }
            return this.virtualStageNumberPropertyName;
        }
    }
}
