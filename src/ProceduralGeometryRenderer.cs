// Stand-in for the procedural geometry renderer: keeps its writers and the elements they write each frame; draws nothing.
using System.Collections.Generic;

public class ProceduralGeometryRenderer<T> where T : struct
{
	private readonly List<ProceduralGeometryWriter<T>> writers = new List<ProceduralGeometryWriter<T>>();

	private readonly List<T> elements = new List<T>();

	public ProceduralGeometryRenderer(string name)
	{
		this.Name = name;
	}

	public string Name { get; private set; }

	public List<T> Elements
	{
		get
		{
			return this.elements;
		}
	}

	public void RegisterWriter(ProceduralGeometryWriter<T> writer)
	{
		this.writers.Add(writer);
	}

	public void UnRegisterWriter(ProceduralGeometryWriter<T> writer)
	{
		this.writers.Remove(writer);
	}

	public void Write(T[] newElements)
	{
		this.elements.AddRange(newElements);
	}

	// Asks every writer for this frame's elements.
	public void LateUpdate()
	{
		this.elements.Clear();
		for (int i = 0; i < this.writers.Count; i++)
		{
			this.writers[i](this);
		}
	}
}
