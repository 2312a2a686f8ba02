// Stand-in for the procedural geometry renderer's writer callback: called to fill a renderer's geometry.
public delegate void ProceduralGeometryWriter<T>(ProceduralGeometryRenderer<T> renderer) where T : struct;
