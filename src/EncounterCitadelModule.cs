/*
 * Represents one module of an encounter citadel. It copies the citadel and group GUIDs from its
 * owning EncounterCitadel, so the citadel and group tag checks treat the module as belonging to
 * that citadel and group. Module and ModuleDefinition are set before BuildSimulationObject, which
 * builds on the module's own simulation object.
 */
using System;
using Cyrotor;
using Cyrotor.Collections;
using Cyrotor.Unity.Simulation;

	public class EncounterCitadelModule : EncounterEntity_CitadelModule
	{
		public EncounterCitadelModule(GameEntityGUID encounterEntityGUID, BasicModule module, EncounterCitadel citadel)
			: base(encounterEntityGUID, citadel)
		{
			// Checked before any field is set, so a null module leaves no partly built entity
			// state beyond the base constructor.
			if (module == null)
			{
				throw new ArgumentNullException("module");
			}
			this.Module = module;
			CitadelModuleEncounterGUID = encounterEntityGUID;
			// citadel must be non-null; it is also passed to the base constructor as the parent.
			CitadelEncounterGUID = citadel.CitadelEncounterGUID;
			GroupEncounterGUID = citadel.GroupEncounterGUID;
            this.ModuleDefinition = this.Module.Definition;

            BuildSimulationObject(this.Module.SimulationObject.Name);
		}

		public BasicModule Module
		{
			get;
			private set;
		}

        public BasicModuleDefinition ModuleDefinition
        {
            get;
            private set;
        }

		public override EncounterEntityType Type
		{
			get
			{
				return EncounterEntityType.CitadelModule;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (this.disposed)
			{
				return;
			}
			base.Dispose(disposing);

			if (disposing)
			{
				this.Module = null;
                this.ModuleDefinition = null;
				this.disposed = true;
			}
		}

		protected override SimulationObject GetSimulationObjectToBuildUpon()
		{
			// The base implementation returns null, so the module's simulation object is the one
			// duplicated.
			return base.GetSimulationObjectToBuildUpon() ?? this.Module.SimulationObject;
		}
	}
