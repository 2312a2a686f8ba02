// Stand-in for the AI module's plugin check: lists the types each assembly references that are not on a whitelist.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;

namespace Cyrotor.Unity.AI
{
	public class AssemblyValidator
	{
		private readonly List<string> assemblyPaths = new List<string>();

		public void LoadAssembliesFromFolder(string path)
		{
			if (File.Exists(path))
			{
				this.assemblyPaths.Add(path);
			}
			else if (Directory.Exists(path))
			{
				this.assemblyPaths.AddRange(Directory.GetFiles(path, "*.dll"));
			}
		}

		// An allowed entry is a full type name, or a prefix ending in ".*" that covers a namespace or a type's members.
		public List<AssemblyValidator.ValidationResult> ValidateAssemblies(List<string> allowedTypes, List<string> allowedAssemblies)
		{
			List<AssemblyValidator.ValidationResult> results = new List<AssemblyValidator.ValidationResult>();
			foreach (string assemblyPath in this.assemblyPaths)
			{
				AssemblyValidator.ValidationResult result = new AssemblyValidator.ValidationResult(System.IO.Path.GetFileNameWithoutExtension(assemblyPath));
				using (FileStream stream = File.OpenRead(assemblyPath))
				using (PEReader peReader = new PEReader(stream))
				{
					MetadataReader metadata = peReader.GetMetadataReader();
					foreach (TypeReferenceHandle handle in metadata.TypeReferences)
					{
						TypeReference reference = metadata.GetTypeReference(handle);
						string typeName = metadata.GetString(reference.Namespace);
						typeName = string.IsNullOrEmpty(typeName) ? metadata.GetString(reference.Name) : typeName + "." + metadata.GetString(reference.Name);
						if (!AssemblyValidator.IsAllowed(typeName, allowedTypes) && !result.InvalidTypes.Contains(typeName))
						{
							result.InvalidTypes.Add(typeName);
						}
					}
				}
				results.Add(result);
			}
			return results;
		}

		private static bool IsAllowed(string typeName, List<string> allowedTypes)
		{
			if (allowedTypes == null)
			{
				return false;
			}
			foreach (string allowed in allowedTypes)
			{
				if (allowed.EndsWith(".*", StringComparison.Ordinal))
				{
					string prefix = allowed.Substring(0, allowed.Length - 2);
					if (typeName == prefix || typeName.StartsWith(prefix + ".", StringComparison.Ordinal))
					{
						return true;
					}
				}
				else if (typeName == allowed)
				{
					return true;
				}
			}
			return false;
		}

		public class ValidationResult
		{
			public ValidationResult(string assemblyName)
			{
				this.AssemblyName = assemblyName;
				this.InvalidTypes = new List<string>();
			}

			public string AssemblyName { get; private set; }

			public List<string> InvalidTypes { get; private set; }

			public bool IsValid
			{
				get
				{
					return this.InvalidTypes.Count == 0;
				}
			}
		}
	}
}
