// Stand-in for the Cyrotor framework: checks prerequisites; given flags, only the prerequisites carrying one of them count.
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Simulation;

namespace Cyrotor.Unity.Framework
{
	public static class PrerequisiteHelper
	{
		private static void ResetFailureFlags(ref List<StaticString> failureFlags)
		{
			if (failureFlags == null)
			{
				failureFlags = new List<StaticString>();
			}
			else
			{
				failureFlags.Clear();
			}
		}

		public static bool CheckPrerequisite(PrerequisiteContext context, Prerequisite prerequisite, params string[] flags)
		{
			if (prerequisite == null)
			{
				return true;
			}

			if (flags != null && flags.Length > 0 && !prerequisite.HasAnyFlag(flags))
			{
				return true;
			}

			return prerequisite.Check(context);
		}

		public static bool CheckPrerequisite(SimulationObject context, Prerequisite prerequisite, params string[] flags)
		{
			return PrerequisiteHelper.CheckPrerequisite(new PrerequisiteContext(context), prerequisite, flags);
		}

		/// <summary>
		/// As CheckPrerequisite; a failed prerequisite adds one failure (built from the flag) per flag it carries.
		/// </summary>
		public static bool CheckPrerequisite<TFailure>(PrerequisiteContext context, Prerequisite prerequisite, List<TFailure> failures, params string[] flags)
		{
			bool result = PrerequisiteHelper.CheckPrerequisite(context, prerequisite, flags);
			if (!result && failures != null && prerequisite.Flags != null)
			{
				foreach (StaticString flag in prerequisite.Flags)
				{
					failures.Add((TFailure)Activator.CreateInstance(typeof(TFailure), flag));
				}
			}

			return result;
		}

		/// <summary>
		/// As CheckPrerequisite; the list is emptied, then receives the flags of the prerequisite when it fails.
		/// </summary>
		public static bool CheckPrerequisite(PrerequisiteContext context, Prerequisite prerequisite, ref List<StaticString> failureFlags, params string[] flags)
		{
			PrerequisiteHelper.ResetFailureFlags(ref failureFlags);
			bool result = PrerequisiteHelper.CheckPrerequisite(context, prerequisite, flags);
			if (!result && prerequisite.Flags != null)
			{
				failureFlags.AddRange(prerequisite.Flags);
			}

			return result;
		}

		/// <summary>
		/// Checks every prerequisite (it does not stop at the first failure); the list is emptied, then receives
		/// the flags of each one that failed.
		/// </summary>
		public static bool CheckPrerequisites(PrerequisiteContext context, IPrerequisiteProvider provider, ref List<StaticString> failureFlags, params string[] flags)
		{
			PrerequisiteHelper.ResetFailureFlags(ref failureFlags);
			bool result = true;
			if (provider != null && provider.Prerequisites != null)
			{
				foreach (Prerequisite prerequisite in provider.Prerequisites)
				{
					if (!PrerequisiteHelper.CheckPrerequisite(context, prerequisite, flags))
					{
						result = false;
						if (prerequisite.Flags != null)
						{
							failureFlags.AddRange(prerequisite.Flags);
						}
					}
				}
			}

			return result;
		}

		public static bool CheckPrerequisites(SimulationObject context, IPrerequisiteProvider provider, ref List<StaticString> failureFlags, params string[] flags)
		{
			return PrerequisiteHelper.CheckPrerequisites(new PrerequisiteContext(context), provider, ref failureFlags, flags);
		}

		public static bool CheckPrerequisites(PrerequisiteContext context, IPrerequisiteProvider provider, params string[] flags)
		{
			if (provider == null || provider.Prerequisites == null)
			{
				return true;
			}

			foreach (Prerequisite prerequisite in provider.Prerequisites)
			{
				if (!PrerequisiteHelper.CheckPrerequisite(context, prerequisite, flags))
				{
					return false;
				}
			}

			return true;
		}

		public static bool CheckPrerequisites(SimulationObject context, IPrerequisiteProvider provider, params string[] flags)
		{
			return PrerequisiteHelper.CheckPrerequisites(new PrerequisiteContext(context), provider, flags);
		}

		/// <summary>
		/// Only the prerequisites that carry every given flag count.
		/// </summary>
		public static bool CheckPrerequisites_AllFlagsOnly(PrerequisiteContext context, IPrerequisiteProvider provider, params string[] flags)
		{
			if (provider == null || provider.Prerequisites == null)
			{
				return true;
			}

			foreach (Prerequisite prerequisite in provider.Prerequisites)
			{
				if (prerequisite == null || (flags != null && !flags.All(prerequisite.HasFlag)))
				{
					continue;
				}

				if (!prerequisite.Check(context))
				{
					return false;
				}
			}

			return true;
		}

		public static bool CheckPrerequisites_AllFlagsOnly(PrerequisiteContext context, IPrerequisiteProvider provider, StaticString[] flags)
		{
			string[] names = flags == null ? null : flags.Select(flag => flag.ToString()).ToArray();
			return PrerequisiteHelper.CheckPrerequisites_AllFlagsOnly(context, provider, names);
		}

		public static bool CheckPrerequisitesAndMetaPrerequisites(PrerequisiteContext context, IPrerequisiteProvider provider, IMetaPrerequisiteProvider metaProvider, params string[] flags)
		{
			if (!PrerequisiteHelper.CheckPrerequisites(context, provider, flags))
			{
				return false;
			}

			if (metaProvider != null && metaProvider.MetaPrerequisites != null)
			{
				foreach (MetaPrerequisite metaPrerequisite in metaProvider.MetaPrerequisites)
				{
					if (!PrerequisiteHelper.CheckPrerequisite(context, metaPrerequisite, flags))
					{
						return false;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Checks every prerequisite and meta prerequisite (it does not stop at the first failure) and adds
		/// one failure (built from the flag) per flag of each one that failed.
		/// </summary>
		public static bool CheckPrerequisitesAndMetaPrerequisites<TFailure>(PrerequisiteContext context, IPrerequisiteProvider provider, IMetaPrerequisiteProvider metaProvider, List<TFailure> failures, params string[] flags)
		{
			bool result = true;
			if (provider != null && provider.Prerequisites != null)
			{
				foreach (Prerequisite prerequisite in provider.Prerequisites)
				{
					result &= PrerequisiteHelper.CheckPrerequisite(context, prerequisite, failures, flags);
				}
			}

			if (metaProvider != null && metaProvider.MetaPrerequisites != null)
			{
				foreach (MetaPrerequisite metaPrerequisite in metaProvider.MetaPrerequisites)
				{
					result &= PrerequisiteHelper.CheckPrerequisite(context, metaPrerequisite, failures, flags);
				}
			}

			return result;
		}
	}
}
