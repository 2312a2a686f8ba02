/*
 * Wraps a Citadel as an encounter entity whose simulation object is built from the citadel's own
 * simulation object. When the citadel has modules and can fire in space battle, it creates one
 * EncounterCitadelModule per module, adds each as a child and registers it with the repository.
 * Group GUID comes from the parent group. Dispose tears down the modules before dropping the
 * citadel reference.
 */
using System;
using Cyrotor;
using Cyrotor.Collections;
using Cyrotor.Unity.Simulation;



	public class EncounterCitadel : EncounterEntity_Citadel
	{
		public EncounterCitadel(GameEntityGUID encounterEntityGUID, Citadel citadel, EncounterGroup parent, IEncounterEntityRepository repository)
			: base(encounterEntityGUID, parent)
		{
			// Citadel must be assigned before BuildSimulationObject runs, because
			// GetSimulationObjectToBuildUpon falls back to Citadel.SimulationObject.
			this.Citadel = citadel;
			CitadelEncounterGUID = encounterEntityGUID;
			// parent must be non-null; its GroupEncounterGUID is copied so tag comparisons see the
			// citadel as part of that group.
			GroupEncounterGUID = parent.GroupEncounterGUID;

			Game.AssertNotNull(this.Citadel);
			BuildSimulationObject(this.Citadel.SimulationObject.Name);

			// When this test fails, Modules stays null, which Dispose checks for.
			if (this.Citadel.Modules != null && this.Citadel.CanFireInSpaceBattle)
			{
				this.Modules = new EncounterCitadelModule[this.Citadel.Modules.Length];
				for (int i = 0; i < this.Citadel.Modules.Length; i++)
				{
					// Each module gets its own repository GUID; the cast requires every citadel
					// module to be a BasicModule.
					this.Modules[i] = new EncounterCitadelModule((GameEntityGUID)repository.GenerateEncounterEntityGUID(), (BasicModule)this.Citadel.Modules[i], this);
					
					this.AddChild(this.Modules[i]);
					repository.Register(this.Modules[i]);
				}
				
			}

			
		}
		
		public Citadel Citadel
		{
			get;
			private set;
		}

		public EncounterCitadelModule[] Modules
		{
			get;
			private set;
		}

		public override StaticString SimulationObjectDefaultDescriptor
		{
			get
			{
				return "ClassCitadelEncounter";
			}
		}

		public override EncounterEntityType Type
		{
			get
			{
				return EncounterEntityType.Citadel;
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
				if (this.Modules != null)
				{
					// Modules are disposed after base.Dispose and each slot is cleared before the
					// array itself is dropped.
					for (int i = 0; i < this.Modules.Length; i++)
					{
						this.Modules[i].Dispose();
						this.Modules[i] = null;
					}
					this.Modules = null;
				}

				this.Citadel = null;

				this.disposed = true;
			}
		}

		protected override SimulationObject GetSimulationObjectToBuildUpon()
		{
			return base.GetSimulationObjectToBuildUpon() ?? this.Citadel.SimulationObject;
		}


		

		
	}
