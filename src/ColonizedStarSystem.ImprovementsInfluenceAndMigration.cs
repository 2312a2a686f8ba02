/*
 * Moves, counts and lists a colonized system's improvements, tracks how the system that influences
 * its node relates to its owner, clamps local manpower, and decides natural and outpost migration.
 * When the node reports a new influencing system, SetSystemWhichInfluences recomputes
 * InfluenceState through GetInfluenceStateFromSystem, swaps the single influence-state descriptor
 * and raises the local and global events. UpdateMigration first undoes the previous link through
 * ResetImmigratingSystem and then picks one foreign neighbour as destination. Source and
 * destination are tied by MigrationDestinationSystem on one side and MigrationSourceSystems on the
 * other, plus non-serialized descriptors on both. Conversion progress is kept per empire in an
 * array indexed by Empire.Index.
 */
#pragma warning disable 1690

#region Using Clauses
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;
#endregion
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Session;

public partial class ColonizedStarSystem :
  SimulationObjectWrapper,
  IHackingOperationStart,
  IHackingOperationTarget,
  IHappinessProvider,
  IConstructibleContext,
  IEffectZoneTarget,
  IEncounterEntityProvider,
  IEncounterGlobalEffectProvider,
  IEntityActionContextProvider_DockedEntities,
  IEntityActionContextProvider_OrbitEntities,
  IHeroAssignation,
  IRankHolder,
  ICouncilOwner,
  ILocalManpowerHolder,
  IRebellionProvider,
  IVisibleEntity,
  IGameEntityWithVision,
  IVisionEntityController,
  IGameEntityWithPosition,
  IGalaxyEntityMappingOverride,
  ILocalizedNameProvider,
  ISimulationObjectProvider,
  IEntityActionInitiator,
  IEmpireProvider,
  IHackingProgramTarget,
  IHackingOperationEntity,
  IGameEntityWithGalaxyPosition,
  INodePositionProvider,
  IGameEntity,
  ICostResolutionContext,
  ILevelHolder,
  IPopulationOwner<Population>,
  IVisionEntity,
  IFogOfWarProviderEntity
{
    /// <summary>
    /// How the system that influences this one relates to its owner; the name of the value is part
    /// of the influence state descriptor name.
    /// </summary>
    public enum ColonizedInfluenceState
    {
        /// <summary>
        /// Returned both when no system influences this one and when the diplomatic relation
        /// carries the neutral-influence ability.
        /// </summary>
        None,
        Owner,
        OwnerFriend,
        OwnerFoe
    }

    /// <summary>
    /// Raised by SetSystemWhichInfluences with the old and new states, also when the state is
    /// unchanged but the influencing system differs.
    /// </summary>
    public event EventHandler<StarSystemInfluenceStateChangedEventArgs> OnInfluenceStateChanged;

    /// <summary>
    /// Raised on every SetInfluenceConversionProgress call, even when the stored value does not
    /// change.
    /// </summary>
    public event EventHandler<EventArgs> OnInfluenceConversionChanged;

    #region System & Improvements transferral

    /// <summary>
    /// Transfers the improvements to the other system. Used in emigration
    /// </summary>
    /// <param name="destinationSystem">The improvement destination</param>
    public void TransferImprovementsToOtherSystem(ColonizedStarSystem destinationSystem, bool forceTransfer = false)
    {
      if (this.starSystemImprovements != null)
      {
        // Walks backwards because RemoveStarSystemImprovement shrinks the list, so a forward index
        // would skip the element after each removal.
        for (int i = this.starSystemImprovements.Count - 1; i >= 0; i--)
        {
          StarSystemImprovement starSystemImprovement = this.starSystemImprovements[i];
          // Non-transferable improvements stay here unless forceTransfer is set.
          if (!starSystemImprovement.IsTransferable && !forceTransfer)
          {
            continue;
          }

          TradingCompany tradingCompany = null;
          // A trade company headquarters is tied to a node, so its headquarters record is cleared
          // before the improvement moves and re-pointed once it has moved.
          if (starSystemImprovement.StarSystemImprovementDefinition is TradeCompanyHeadquartersStarSystemImprovementDefinition)
          {
            DepartmentOfCommerce departmentOfCommerce = empire.GetAgency<DepartmentOfCommerce>();
            Game.AssertNotNull(departmentOfCommerce);
            tradingCompany = departmentOfCommerce.GetTradingCompanyAtNodePosition(this.NodePosition);
            if (tradingCompany != null)
            {
              // Uses the department of this system's empire field; the headquarters holds zero
              // GUIDs and an invalid position until the block after the move fills them in again.
              tradingCompany.Headquarters.SupportingGameEntityGUID = GameEntityGUID.Zero;
              tradingCompany.Headquarters.ImprovementGUID = GameEntityGUID.Zero;
              tradingCompany.Headquarters.NodePosition = global::NodePosition.Invalid;
            }
          }

          // Eternal improvements are moved only when forced, and they are unregistered first and
          // registered again after the move. Without forcing they are removed from this system and
          // not added anywhere.
          if (starSystemImprovement.IsEternal)
          {
            var EternalImprovementManagementService = Cyrotor.Unity.Framework.Services.GetService<IEternalImprovementManagementService>();

            if (forceTransfer)
            {
              EternalImprovementManagementService.UnregisterEternalImprovement(starSystemImprovement);
              this.RemoveStarSystemImprovement(starSystemImprovement, false);
              destinationSystem.AddStarSystemImprovement(starSystemImprovement);
              EternalImprovementManagementService.RegisterEternalImprovement(starSystemImprovement);
            }
            else
            {
              this.RemoveStarSystemImprovement(starSystemImprovement, false);
            }
          }
          else
          {
            this.RemoveStarSystemImprovement(starSystemImprovement, false);
            destinationSystem.AddStarSystemImprovement(starSystemImprovement);
          }

          // Points the headquarters at the moved improvement and the destination system. The old
          // trading routes are dropped because they started from the old position.
          if (tradingCompany != null)
          {
            tradingCompany.Headquarters.ImprovementGUID = starSystemImprovement.GUID;
            tradingCompany.Headquarters.SupportingGameEntityGUID = destinationSystem.GUID;
            tradingCompany.Headquarters.NodePosition = destinationSystem.NodePosition;
            tradingCompany.Headquarters.DestroyTradingRoutes();
            DepartmentOfCommerce.NotifyTradingCompanyStructureUpdated(tradingCompany.Headquarters);
          }
        }
      }

      if (this.recipeImprovements != null)
      {
        // Always takes index 0 and ends only because RemoveRecipeImprovement takes the item out of
        // this list; each one is re-added to the destination in its original order.
        while (this.recipeImprovements.Count > 0)
        {
          RecipeImprovement recipeImprovement = this.recipeImprovements[0];
          this.RemoveRecipeImprovement(recipeImprovement, false);
          destinationSystem.AddRecipeImprovement(recipeImprovement, false);
        }
      }
    }

    /// <summary>
    /// Gets the number of wainders (Ex: Statue of Unity.
    /// </summary>
    /// <returns></returns>
    public int GetWonderImprovementsCount() {
      // Counts every eternal improvement whether or not it is transferable, while
      // RemoveWonderImprovements removes only those that are both.
      int count = 0;

      // gather wonders
      for (int im = starSystemImprovements.Count - 1; im >= 0; im--) {
        var improvement = starSystemImprovements[im];
        if (!improvement.IsEternal) {
          continue;
        }
        count++;
      }

      return count;
    }

    /// <summary>
    /// Removes the transferable wonder improvements from this system.
    /// </summary>
    public void RemoveWonderImprovements(bool erased) {

      if (this.starSystemImprovements != null)
      {
        // gather wonders
        for (int i = this.starSystemImprovements.Count - 1; i >= 0; i--)
        {
          // An improvement is removed only when it is both transferable and eternal; the false
          // argument matches the one used when improvements are transferred.
          StarSystemImprovement starSystemImprovement = this.starSystemImprovements[i];
          if (!starSystemImprovement.IsTransferable) {
            continue;
          }
          if (!starSystemImprovement.IsEternal) {
            continue;
          }

          this.RemoveStarSystemImprovement(starSystemImprovement, false);
        }

      }

    }

    #endregion

    #region Improvements Destruction

    public List<ImprovementWithProductionCost> GetDestructibleImprovementsOnSystem() {
      // Collects star system improvements, then improvements on each colonized planet, and sorts
      // them by the comparison defined on ImprovementWithProductionCost.
      List<ImprovementWithProductionCost> listDestructible = new List<ImprovementWithProductionCost>();

      for (int index = 0; index < this.starSystemImprovements.Count; index++) {
        StarSystemImprovement improvement = this.starSystemImprovements[index];

        // The immunity tag is checked only for star system improvements; planet improvements below
        // are filtered on IsDestructible alone.
        if (improvement.StarSystemImprovementDefinition.Tags.Contains(StarSystemImprovementDefinition.ImmuneToBombardmentAndDecay)) {
          continue;
        }

        if (!improvement.IsDestructible()) {
          continue;
        }

        listDestructible.Add(new ImprovementWithProductionCost(improvement, this, improvement.StarSystemImprovementDefinition));
      }

      if (this.PlanetsColonized != null) {
        for (int index = 0; index < this.planetsColonized.Count; index++) {
          ColonizedPlanet colonizedPlanet = this.PlanetsColonized[index];
          if (colonizedPlanet.PlanetImprovements != null) {
            for (int improvementIndex = 0; improvementIndex < colonizedPlanet.PlanetImprovements.Count; improvementIndex++) {
              PlanetImprovement improvement = colonizedPlanet.PlanetImprovements[improvementIndex];
              if (!improvement.IsDestructible()) {
                continue;
              }

              listDestructible.Add(new ImprovementWithProductionCost(improvement, this, improvement.PlanetImprovementDefinition));
            }
          }
        }
      }

      listDestructible.Sort();
      return listDestructible;
    }

    public int GetDestructibleImprovementsCount() {
      // Counts with IsDestructible alone and does not apply the immunity-tag check, so it can be
      // higher than the list built above.
      int result = 0;

      for (int index = 0; index < this.starSystemImprovements.Count; index++) {
        StarSystemImprovement improvement = this.starSystemImprovements[index];

        if (!improvement.IsDestructible()) {
          continue;
        }

        result++;
      }

      if (this.PlanetsColonized != null) {
        for (int index = 0; index < this.planetsColonized.Count; index++) {
          ColonizedPlanet colonizedPlanet = this.PlanetsColonized[index];
          if (colonizedPlanet.PlanetImprovements != null) {
            for (int improvementIndex = 0; improvementIndex < colonizedPlanet.PlanetImprovements.Count; improvementIndex++) {
              PlanetImprovement improvement = colonizedPlanet.PlanetImprovements[improvementIndex];
              if (!improvement.IsDestructible()) {
                continue;
              }

              result++;
            }
          }
        }
      }

      return result;
    }

    public int GetRemainingTurnsBeforeCleansingFinishes() {
      // One turn per population unit plus one per destructible improvement; for example 5
      // population and 3 listed improvements give 8 turns.
      return this.PopulationCount + this.GetDestructibleImprovementsOnSystem().Count;
    }

    #endregion

    #region Improvements building & loading

    /// <summary>
    /// Re-attaches improvements that are already in the lists, such as after loading, so that
    /// context and collection events are set up.
    /// </summary>
    protected void LoadImprovements() {
      // Start System Improvements
      for (int i = 0; i < this.starSystemImprovements.Count; i++) {
        // The improvement is already in starSystemImprovements here, so
        // InternalAddStarSystemImprovement's Contains check keeps it from being added twice.
        this.InternalAddStarSystemImprovement(this.starSystemImprovements[i]);
      }

      // Start Recipe Improvements
      for (int i = 0; i < this.recipeImprovements.Count; i++) {
        // The true argument is the one flag value used on load, while transfers pass false.
        this.AddRecipeImprovement(this.recipeImprovements[i], true);
      }
    }

    private void InternalAddStarSystemImprovement(StarSystemImprovement starSystemImprovement) {
      // Improvements whose definition did not resolve are left out entirely and get no context and
      // no event.
      if (starSystemImprovement.StarSystemImprovementDefinition == null) {
        return;
      }

      if (!this.starSystemImprovements.Contains(starSystemImprovement)) {
        // The cached union of all improvements is reset only when the list actually changes.
        this.starSystemImprovements.Add(starSystemImprovement);
        this.cachedAllImprovements = null;
      }

      // Context and the Add event are set even when the improvement was already present, which
      // LoadImprovements depends on.
      starSystemImprovement.Context = this;

      this.OnStarSystemImprovementCollectionChange(CollectionChangeAction.Add, starSystemImprovement);
    }


    private void ApplyFastForwardedDescriptor(SimulationObject target) {
      Game.AssertNotNull(this.DescriptorDatabase);
      SimulationDescriptor descriptor;
      // When the descriptor is missing from the database, the error is logged and the target is
      // left unchanged.
      if (!this.DescriptorDatabase.TryGetValue(ColonizedStarSystem.FastForwardedImprovementDescriptor, out descriptor)) {
        Game.LogError("Could not retrieve SimulationDescriptor {0}", ColonizedStarSystem.FastForwardedImprovementDescriptor);
        return;
      }

      target.AddDescriptor(descriptor);
    }

    #endregion

    #region Systems updates

    private void OnStarSystemImprovementCollectionChange(CollectionChangeAction action, object element) {
      if (this.StarSystemImprovementCollectionChange != null) {
        this.StarSystemImprovementCollectionChange(this, new CollectionChangeEventArgs(action, element));
      }
    }

    private void OnRecipeImprovementCollectionChange(CollectionChangeAction action, object element) {
      if (this.RecipeImprovementCollectionChange != null) {
        this.RecipeImprovementCollectionChange(this, new CollectionChangeEventArgs(action, element));
      }
    }

    #endregion
    #region Systems under influence

    /// <summary>
    /// Gets a boolean indicating whether or not this instance can influences others systems.
    /// </summary>
    public virtual bool CanInfluenceOthers
    {
      get
      {
        MinorEmpire minorEmpire = this.Empire as MinorEmpire;
        if (minorEmpire != null)
        {
          // Relies on the enum order: only ownership types declared after Suzerainty let a minor
          // empire influence others.
          return minorEmpire.OwnershipType > MinorEmpireOwnershipType.Suzerainty;
        }

        // Any other empire that is not a major empire cannot influence.
        return this.Empire is MajorEmpire;
      }
    }

    public Empire InfluenceOwner
    {
      get
      {
        MinorEmpire minorEmpire = this.Empire as MinorEmpire;
        // A minor empire under Integration lends its influence to its owner; any other empire
        // influences in its own name.
        if (minorEmpire != null && minorEmpire.OwnershipType == MinorEmpireOwnershipType.Integration)
        {
          return minorEmpire.Owner;
        }

        return this.empire;
      }
    }

    /// <summary>
    /// Gets the last influence value.
    /// </summary>
    public float LastInfluenceValue
    {
      get;
      set;
    }

    /// <summary>
    /// Gets the current influence state.
    /// </summary>
    public ColonizedInfluenceState InfluenceState
    {
      // Written only by SetSystemWhichInfluences.
      get;
      private set;
    }

    /// <summary>Gets the system which influences this one.</summary>
    public ColonizedStarSystem SystemWhichInfluences
    {
      get
      {
        // Read from the node on each access rather than cached, so it always reflects the node's
        // current value.
        return this.Node.SystemWhichInfluences;
      }
    }

    /// <summary>
    /// Gets the current system influence stock value.
    /// </summary>
    public float SystemInfluenceStock
    {
      get
      {
        return this.GetPropertyValue(SimulationProperties.StarSystem.SystemInfluenceStock);
      }
    }

    /// <summary>
    /// Gets the last time a influence event happened;
    /// </summary>
    public int TurnsSinceLastInfluenceEvent
    {
      get;
      private set;
    }

    /// <summary>
    /// Gets the influence conversion progress of the specified empire.
    /// </summary>
    /// <param name="empire">The empire.</param>
    /// <returns>A value between [0 and 1] that indicating the progress toward full conversion for the specified empire. One indicates that the system is now definitily part of the specified empire, and cannot be finalized by another empire.</returns>
    public float GetInfluenceConversionProgress(Empire empire)
    {
      if (empire == null)
      {
        throw new ArgumentNullException("empire");
      }

      // Compared by index, so the owning empire never has a slot in use; asking for it throws
      // instead of returning a value.
      if (empire.Index == this.Empire.Index)
      {
        throw new Cyrotor.Diagnostics.Exception("The owner of the system can't have an influence conversion progress value.");
      }

      Game.AssertNotNull(this.influenceConversionProgresses);
      // The array is indexed by Empire.Index and must have been sized to cover every empire index.
      return this.influenceConversionProgresses[empire.Index];
    }

    /// <summary>
    /// Sets the influence conversion progress of the specified empire.
    /// </summary>
    /// <param name="empire">The empire.</param>
    /// <param name="progress">The progress value. A value of zero indicates that the conversion process has been reset. A value between [0 and 1] indicates that the empire is currently modifying the control of the system. A value of 1 means that the conversion process is complete.</param>
    /// <remarks>
    /// The empire is responsible of reseting the conversion process when that make sense. There is no way to predict in this class were the faction are between each other and what does this or that victories mean in terms of friendship and such.
    /// </remarks>
    public void SetInfluenceConversionProgress(Empire empire, float progress)
    {
      if (empire == null)
      {
        throw new ArgumentNullException("empire");
      }

      if (empire.Index == this.Empire.Index)
      {
        throw new Cyrotor.Diagnostics.Exception("The owner of the system can't have an influence conversion progress value.");
      }

      Game.AssertNotNull(this.influenceConversionProgresses);
      // Clamped into [0, 1]; for example 1.3 is stored as 1 and -0.2 as 0.
      this.influenceConversionProgresses[empire.Index] = Mathf.Clamp01(progress);

      if (this.OnInfluenceConversionChanged != null)
      {
        this.OnInfluenceConversionChanged(this, new EventArgs());
      }
    }

    /// <summary>
    /// This method must be called after the influence computation for each system.
    /// </summary>
    public void PostInfluenceComputation()
    {
      // Together with the reset in NotifyInfluenceConversionEvent, this counts the influence
      // computations since the last conversion event.
      this.TurnsSinceLastInfluenceEvent++;
    }

    /// <summary>
    /// Changes the state of the system in regards to it's under influence state.
    /// </summary>
    /// <param name="net"></param>
    public void NotifyInfluenceConversionEvent(float net)
    {
      // Resetting here, while PostInfluenceComputation increments, makes the counter 0 on the turn
      // of the event.
      this.TurnsSinceLastInfluenceEvent = 0;

      var eventService = Cyrotor.Unity.Framework.Services.GetService<IEventService>();
      Game.AssertNotNull(eventService);
      // The event names the InfluenceOwner of the influencing system, so an integrated minor
      // empire's owner is reported. An influencing system is required here.
      Game.AssertNotNull(this.SystemWhichInfluences);
      eventService.Notify(new EventSystemUnderInfluence(this.Empire, this, this.SystemWhichInfluences.InfluenceOwner, net));
    }

    public void RefreshInfluenceState()
    {
      // Passing the same system as both arguments skips the early return only when the recomputed
      // state differs. This picks up diplomatic changes that alter the state without changing the
      // influencing system.
      this.SetSystemWhichInfluences(this.SystemWhichInfluences, this.SystemWhichInfluences);
    }

    protected virtual void OnStarSystemLost()
    {
      Hero hero = this.AssignedHero;
      if (hero != null)
      {
        // A hero assigned to a lost system loses their role and is injured before the TimeBubble
        // descriptors are removed.
        hero.SetRole(null, false);
        hero.Injure();
      }

      this.RemoveDescriptorByType("TimeBubble");
    }

    private ColonizedInfluenceState GetInfluenceStateFromSystem(ColonizedStarSystem systemWhichInfluences)
    {
      if (systemWhichInfluences == null)
      {
        return ColonizedInfluenceState.None;
      }

      // A disposed system is only logged, and the state is still computed.
      if (this.disposed)
      {
        Game.LogError("{0} has been disposed but was still used for influence.", this.LocalizedName);
      }

      Game.AssertNotNull(this.Empire);
      Game.AssertNotNull(systemWhichInfluences.Empire);

      // Same empire index means the influencing system belongs to this system's owner.
      if (this.Empire.Index == systemWhichInfluences.Empire.Index)
      {
        return ColonizedInfluenceState.Owner;
      }

      // The relation is read from the influencing empire's side when it has a foreign affairs
      // department, and otherwise from this empire's side toward it.
      DepartmentOfForeignAffairs departmentOfForeignAffairs = systemWhichInfluences.Empire.GetAgency<DepartmentOfForeignAffairs>();
      DiplomaticRelation diplomaticRelation;
      if (departmentOfForeignAffairs != null)
      {
        diplomaticRelation = departmentOfForeignAffairs.GetDiplomaticRelation(this.Empire);
      }
      else
      {
        departmentOfForeignAffairs = this.Empire.GetAgency<DepartmentOfForeignAffairs>();
        Game.AssertNotNull(departmentOfForeignAffairs);
        diplomaticRelation = departmentOfForeignAffairs.GetDiplomaticRelation(systemWhichInfluences.Empire);
      }

      Game.AssertNotNull(diplomaticRelation);
      // Friendly influence takes priority over neutral influence; a relation with neither ability
      // counts as hostile.
      if (diplomaticRelation.HasAbility(DiplomaticAbilityDefinition.Names.FriendlyInfluence))
      {
        return ColonizedInfluenceState.OwnerFriend;
      }
      else if (diplomaticRelation.HasAbility(DiplomaticAbilityDefinition.Names.NeutralInfluence))
      {
        return ColonizedInfluenceState.None;
      }
      return ColonizedInfluenceState.OwnerFoe;
    }

    private void Node_SystemWhichInfluencesChanged(object sender, SystemWhichInfluencesChangeEventArgs eventArgs)
    {
      this.SetSystemWhichInfluences(eventArgs.SystemWhichInfluenced, eventArgs.SystemWhichInfluences);
      // A new influencing system can change siege and orbiting fleet effects, so both are marked
      // for recomputation.
      this.SiegeDirty = true;
      this.OrbitingFleetEffectsDirty = true;
    }

    private void SetSystemWhichInfluences(ColonizedStarSystem systemWhichInfluenced, ColonizedStarSystem systemWhichInfluences)
    {
      var oldState = this.InfluenceState;
      // The state is stored before the early-return test, so it is always up to date even when
      // nothing else runs.
      this.InfluenceState = this.GetInfluenceStateFromSystem(systemWhichInfluences);

      // Nothing is redone only when the state is unchanged and both arguments are the same system,
      // as in RefreshInfluenceState.
      if (oldState == this.InfluenceState && systemWhichInfluences == systemWhichInfluenced)
      {
        return;
      }

      // Removing every descriptor of this type first keeps exactly one influence-state descriptor
      // on the system.
      this.RemoveDescriptorByType("ColonizedStarSystemInfluenceState");

      StaticString name;
      // Empires that can root systems get a separate descriptor family. For example OwnerFoe
      // becomes ColonizedStarSystemInfluenceStateRootOwnerFoe instead of
      // ColonizedStarSystemInfluenceStateOwnerFoe.
      if (systemWhichInfluences != null && systemWhichInfluences.empire != null && systemWhichInfluences.empire.CanRootSystems)
      {
        // We must have an other descriptor when the faction will be root.
        name = string.Format("ColonizedStarSystemInfluenceStateRoot{0}", this.InfluenceState);
      }
      else
      {
        name = string.Format("ColonizedStarSystemInfluenceState{0}", this.InfluenceState);
      }

      SimulationDescriptor descriptor;
      if (this.DescriptorDatabase.TryGetValue(name, out descriptor))
      {
        // The refresh is needed for the new descriptor's modifiers to reach the property values.
        this.AddDescriptor(descriptor, false);
        this.Refresh(false);
      }
      else
      {
        Cyrotor.Diagnostics.LogError("Cannot find descriptor {0}", name);
      }

      if (this.OnInfluenceStateChanged != null)
      {
        this.OnInfluenceStateChanged(this, new StarSystemInfluenceStateChangedEventArgs(this, oldState, this.InfluenceState));
      }

      // Again special case for destroyed.
      if (oldState != this.InfluenceState && !this.Destroyed)
      {
        var eventService = Cyrotor.Unity.Framework.Services.GetService<IEventService>();
        Game.AssertNotNull(eventService);
        eventService.Notify(new EventSystemInfluenceChanged(this.Empire, this.SystemWhichInfluences != null ? this.SystemWhichInfluences.Empire : this.Empire, this));
      }
    }

    private float GetSystemBuyOutCost()
    {
      // -1 means no buy-out is possible: nothing influences this system, or the influencer already
      // owns it.
      if (this.SystemWhichInfluences == null || this.SystemWhichInfluences.empireIndex == this.Empire.Index)
      {
        return -1f;
      }

      if (this.empire == null)
      {
        return -1f;
      }

      Empire targetEmpire = this.SystemWhichInfluences.Empire;
      // The influencing empire must hold the capture-with-influence ability toward this system's
      // owner.
      if (!DepartmentOfForeignAffairs.HasDiplomaticAbility(targetEmpire, this.empire, DiplomaticAbilityDefinition.Names.CaptureSystemsWithInfluence))
      {
        return -1f;
      }

      DepartmentOfTheTreasury departmentOfTheTreasury = targetEmpire.GetAgency<DepartmentOfTheTreasury>();
      if (departmentOfTheTreasury != null)
      {
        // The cost comes from the influencing empire's treasury, not from this system's owner.
        return departmentOfTheTreasury.CalculateInfluenceConversionCost(this);
      }

      return -1f;
    }

    #endregion

    #region ILocalManpowerHolder implementation

    public float GetLocalManpowerStock()
    {
      return this.GetPropertyValue(SimulationProperties.StarSystem.SystemManpowerStock);
    }

    public float GetMaximumLocalManpower()
    {
      return this.GetPropertyValue(SimulationProperties.StarSystem.MaximumSystemManpower);
    }

    public void SetLocalManpowerStock(float localManpower)
    {
      // Clamped into [0, maximum]; with a maximum of 40, an input of 55 stores 40 and an input of
      // -3 stores 0.
      float newValue = Math.Min(localManpower, this.GetPropertyValue(SimulationProperties.StarSystem.MaximumSystemManpower));
      newValue = Math.Max(newValue, 0f);

      this.SetPropertyBaseValue(SimulationProperties.StarSystem.SystemManpowerStock, newValue);
      // Refresh makes the new base value show up in the property read back by
      // GetLocalManpowerStock.
      this.Refresh(false);
    }

    public bool CheckForManpowerPropertyChange()
    {
      float maximumSystemManpowerRefillRate = this.GetPropertyValue(SimulationProperties.StarSystem.MaximumSystemManpowerRefillRate);
      float maximumShipManpower = this.GetPropertyValue(SimulationProperties.StarSystem.MaximumSystemManpower);
      float shipManpowerStock = this.GetPropertyValue(SimulationProperties.StarSystem.SystemManpowerStock);

      // Compares against the values cached by the previous call, so two calls in a row with no
      // property change in between give true at most once.
      bool hasChanged = (maximumSystemManpowerRefillRate != this.lastMaximumShipManpowerRefillRate) || (maximumShipManpower != this.lastMaximumShipManpower) || shipManpowerStock != this.lastShipManpowerStock;

      // The cache is updated whether or not anything changed, which makes this call consume the
      // change.
      this.lastMaximumShipManpowerRefillRate = maximumSystemManpowerRefillRate;
      this.lastMaximumShipManpower = maximumShipManpower;
      this.lastShipManpowerStock = shipManpowerStock;

      return hasChanged;
    }

    #endregion

    #region Migration

    public bool IsPopulationEmigrating
    {
      get
      {
        // The tag comes from the emigrating descriptor that UpdateMigration adds and removes.
        return this.SimulationObject != null && this.SimulationObject.Tags.Contains(ColonizedStarSystem.EmigratingSystem);
      }
    }

    public bool IsPopulationImmigrating
    {
      get
      {
        return this.SimulationObject != null && this.SimulationObject.Tags.Contains(ColonizedStarSystem.ImmigratingSystem);
      }
    }

    public bool MigrationDirty
    {
      get;
      set;
    }

    /// <summary>
    /// The destination system for the migrating Population in the System
    /// </summary>
    public ColonizedStarSystem MigrationDestinationSystem
    {
      get;
      private set;
    }

    public List<ColonizedStarSystem> MigrationSourceSystems
    {
      get { return this.migrationSourceSystems; }
    }

    public float MigrationScore
    {
      get { return GetPropertyValue(SimulationProperties.StarSystem.MigrationScore); }
    }

    // this determine wether or not the system wants to send people by himself
    // it deals with population values
    public virtual bool IsSuitableForNaturalEmigration {
      get {
        if (State != StarSystemState.Colony) {
          return false;
        }

        // GhostEmpire cannot receive or give anything
        if ((empire != null) && empire.HasGhostSystems) {
          return false;
        }

        if (IsBeingBlockaded || IsBeingInvaded) { // no natural immigration if system is being blockades, would be better at module level IRL

          return false;
        }

        // Emigration needs a score below 50 and immigration a score of at least 50, so one system
        // is never suitable for both.
        if (MigrablePopulationCount <= 0) {
          return false;
        }

        if (MigrationScore >= 50) {
          return false;
        }

        if (Node.IsLocked) {
          return false;
        }

        return true;
      }
    }

    // this determine wether or not the system wants people
    // it deals with population values.
    public virtual bool IsSuitableForNaturalImmigration {
      get {
        if (State != StarSystemState.Colony) {
          return false;
        }

        // GhostEmpire cannot receive or give anything
        if ((empire != null) && empire.HasGhostSystems) {
          return false;
        }

        if (IsBeingBlockaded || IsBeingInvaded) { // no natural immigration if system is being blockades, would be better at module level IRL

          return false;
        }

        // A system at or above its maximum population cannot take immigrants, whatever its score.
        if (PopulationCount >= MaximumPopulationCount) {
          return false;
        }

        if (MigrationScore < 50) {
          return false;
        }

        if (Node.IsLocked) {
          return false;
        }

        return true;
      }
    }

    /// <summary>
    /// Get the time for the next emigrant for this system to leave.
    /// </summary>
    public int TurnsBeforeMigrationDeparture {
      get {
        // int.MaxValue stands for never: there is no movable population, or the net growth is not
        // positive.
        if (this.MovablePopulationCount <= 0) {
          return int.MaxValue;
        }

        float minGrowth, maxGrowth;
        this.GetGrowthLimits(out minGrowth, out maxGrowth);

        float limitDifference = maxGrowth - minGrowth;

        // Equal growth limits need no accumulation, so departure is immediate.
        if (limitDifference == 0) {
          return 0;
        }

        float NetPopulationGrowth = this.NetSystemMigrationGrowth;
        if (NetPopulationGrowth <= 0) {
          return int.MaxValue;
        }

        float growth = this.SystemMigrationGrowthStock;
        float remaining = limitDifference - growth;

        // Rounded up to whole turns. With limits 0 and 10, a stock of 4 and a net growth of 1.5, 6
        // remains, 6 / 1.5 = 4 turns; with a net growth of 4 it would be ceil(1.5) = 2.
        return (int)Math.Ceiling(remaining / NetPopulationGrowth);
      }
    }

    public float NetSystemMigrationGrowth
    {
      get
      {
        return this.GetPropertyValue(SimulationProperties.StarSystem.NetSystemMigrationGrowth);
      }
    }

    public float SystemMigrationGrowthStock
    {
      get
      {
        return this.GetPropertyValue(SimulationProperties.StarSystem.SystemMigrationGrowthStock);
      }
      set
      {
        this.SetPropertyBaseValue(SimulationProperties.StarSystem.SystemMigrationGrowthStock, value);
      }
    }
    public void UpdateMigration()
    {
      // Each call rebuilds the link from scratch: the emigrating descriptor and the previous
      // destination link are dropped before the suitability check, so an unsuitable system ends
      // with no link.
      this.RemoveDescriptorByName(EmigratingSystem);
      ResetImmigratingSystem();

      if (!IsSuitableForNaturalEmigration) {
        return;
      }

      // Starting the best score at 50 matches the immigration threshold, so any suitable
      // destination can be the first pick.
      float maxMigrationScore = 50;
      float distance = float.MaxValue;
      ColonizedStarSystem migrationDestinationSystem = null;

      // known where gather immigrants
      foreach (ColonizedStarSystem system in this.GetNeighbours(this.empire)) {
        if (!system.IsSuitableForNaturalImmigration) {
          continue;
        }

        // Natural migration only crosses empire borders; same-empire neighbours are skipped.
        if (system.Empire == this.Empire) {
          continue;
        }

        // Test immigration rights
        if (!DepartmentOfForeignAffairs.HasDiplomaticAbility(system.Empire, this.Empire, DiplomaticAbilityDefinition.Names.Migration))
        {
          continue;
        }

        if (system.MigrationScore < maxMigrationScore) {
          continue;
        }

        float newDistance = (system.GalaxyPosition - this.GalaxyPosition).SquareMagnitude;
        // A higher score always wins; on equal scores the closer system, by squared distance,
        // wins, and an equal distance lets the later one replace the earlier. For example, A with
        // score 60 at distance 9 and then B with 60 at 4 gives B, and a later C with 55 is
        // skipped.
        if (system.MigrationScore == maxMigrationScore && newDistance > distance) {
          continue;
        }

        migrationDestinationSystem = system;
        maxMigrationScore = system.MigrationScore;
        distance = newDistance;
      }

      // Create links
      if (migrationDestinationSystem != null) {
        this.MigrationDestinationSystem = migrationDestinationSystem;
        // The destination's source list is the back-reference that ResetImmigratingSystem uses to
        // undo this link.
        migrationDestinationSystem.MigrationSourceSystems.Add(this);

        Game.AssertNotNull(this.DescriptorDatabase);
        SimulationDescriptor descriptor;
        // If the descriptor is missing, the link stays in place but neither system gets its
        // descriptor.
        if (!this.DescriptorDatabase.TryGetValue(EmigratingSystem, out descriptor)) {
          Data.LogError("Could not retrieve SimulationDescriptor '{0}'", EmigratingSystem);
          return;
        }

        // Both migration descriptors must not be serializable, because the link is rebuilt by
        // UpdateMigration rather than saved.
        Data.Assert(!descriptor.IsSerializable, "{0} should not be serializable", EmigratingSystem);
        this.AddDescriptor(descriptor, false);
        this.Refresh(false);

        // Several sources can share one destination, so the immigrating descriptor is added only
        // by the first one.
        if (!this.MigrationDestinationSystem.GetTags().Contains(ImmigratingSystem)) {
          if (!this.DescriptorDatabase.TryGetValue(ImmigratingSystem, out descriptor)) {
            Data.LogError("Could not retrieve SimulationDescriptor '{0}'", ImmigratingSystem);
            return;
          }

          Data.Assert(!descriptor.IsSerializable, "{0} should not be serializable", ImmigratingSystem);
          this.MigrationDestinationSystem.AddDescriptor(descriptor, false);
          this.MigrationDestinationSystem.Refresh(false);
        }
      }
    }

    public void SetMigrationDirty() {
      this.MigrationDirty = true;
      //notify neighbors
      foreach (ColonizedStarSystem neighbor in GetNeighbours(null)) {
        neighbor.MigrationDirty = true;
      }
    }

    /// <summary>
    /// Cleanly removes references to this system in the MigratingSystem / ImmigratingSystem scheme.
    /// </summary>
    private void ResetImmigratingSystem() {
      if (MigrationDestinationSystem != null) {
        this.MigrationDestinationSystem.MigrationSourceSystems.Remove(this);
        // The destination keeps its immigrating descriptor while other sources remain; a destroyed
        // destination is left as is.
        if (!this.MigrationDestinationSystem.Destroyed && this.MigrationDestinationSystem.MigrationSourceSystems.Count == 0) {
          this.MigrationDestinationSystem.RemoveDescriptorByName(ImmigratingSystem);
        }
        this.MigrationDestinationSystem = null;
      }
    }

    #endregion

    #region Outpost migration

    public event EventHandler<OutpostMigrationSourceChangedEventArgs> OnMigrationSourceChanged;

    /// <summary>
    /// Gets the outpost migration source.
    /// </summary>
    /// <value>
    /// The outpost migration source.
    /// </value>
    public ColonizedStarSystem OutpostMigrationSource
    {
      get { return this.outpostMigrationSource; }
      private set
      {
        // The handlers on the old source and its empire's interior department are removed before
        // the field changes, so at most one source is watched at a time.
        if (this.outpostMigrationSource != null)
        {
          this.outpostMigrationSource.OnStarSystemStateChanged -= OutpostMigrationSource_OnStarSystemStateChanged;
          DepartmentOfTheInterior departmentOfTheInterior = this.outpostMigrationSource.Empire.GetAgency<DepartmentOfTheInterior>();
          if (departmentOfTheInterior != null)
          {
            departmentOfTheInterior.ColonizedStarSystemCollectionChange -= DepartmentOfTheInterior_ColonizedStarSystemCollectionChange;
          }
        }

        this.outpostMigrationSource = value;

        if (this.outpostMigrationSource != null)
        {
          this.outpostMigrationSource.OnStarSystemStateChanged += OutpostMigrationSource_OnStarSystemStateChanged;
          DepartmentOfTheInterior departmentOfTheInterior = this.outpostMigrationSource.Empire.GetAgency<DepartmentOfTheInterior>();
          if (departmentOfTheInterior != null)
          {
            departmentOfTheInterior.ColonizedStarSystemCollectionChange += DepartmentOfTheInterior_ColonizedStarSystemCollectionChange;
          }
        }
      }
    }

    /// <summary>
    /// Gets the outpost migration flux.
    /// </summary>
    /// <value>
    /// The outpost migration flux.
    /// </value>
    public OutpostMigrationFlux OutpostMigrationFlux
    {
      get;
      private set;
    }

    /// <summary>
    /// Gets the outpost migration destination systems.
    /// </summary>
    /// <value>
    /// The outpost migration destination systems.
    /// </value>
    public List<ColonizedStarSystem> OutpostMigrationDestinationSystems
    {
      get { return this.outpostMigrationDestinationSystems; }
    }

    /// <summary>
    /// Determines whether this instance is receiving outpost migration.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is receiving outpost migration; otherwise, <c>false</c>.
    /// </value>
    public bool IsReceivingOutpostMigration
    {
      get
      {
        if (this.OutpostMigrationSource == null)
        {
          return false;
        }

        // The source's own eligibility check runs first; blockade and the incoming-ship cap are
        // then checked on this outpost.
        if (!this.OutpostMigrationSource.CanEmigrateToOutpost(this))
        {
          return false;
        }

        if (this.IsBeingBlockaded)
        {
          return false;
        }

        if (this.HasReachedMaximumIncomingShips)
        {
          return false;
        }

        return true;
      }
    }

    /// <summary>
    /// Gets a boolean indicating whether or not this instance can receive or contribute to a outpost migration.
    /// </summary>
    public virtual bool IsSuitableForOutpostMigration
    {
      get
      {
        if (this.Destroyed)
        {
          return false;
        }

        if (this.State != StarSystemState.Colony)
        {
          return false;
        }

        if (this.IsBeingBlockaded || this.IsBeingInvaded)
        {
          return false;
        }

        // Below one population unit there is nothing to migrate.
        if (this.PopulationCount < 1)
        {
          return false;
        }

        if (this.Node.IsLocked)
        {
          return false;
        }

        return true;
      }
    }

    public int TurnsBeforeAutomatedShipRequest
    {
      get
      {
        if (this.OutpostMigrationFlux == null)
        {
          return 0;
        }

        // The cast truncates toward zero, so 2.7 turns read as 2.
        return (int)this.OutpostMigrationFlux.TurnsBeforeAutomatedShipRequest;
      }
    }

    public float SystemOutpostMigrationGrowthStock
    {
      get
      {
        if (this.OutpostMigrationFlux == null)
        {
          return 0;
        }

        return this.OutpostMigrationFlux.SystemOutpostMigrationGrowthStock;
      }
    }

    public int TurnsSpentWithoutAColony
    {
      get;
      set;
    }

    public int BaseTurnsBeforeAutomatedShipRequest
    {
      get
      {
        // Rounded up, unlike the truncation in TurnsBeforeAutomatedShipRequest; for example 2.1
        // gives 3.
        return (int)Math.Ceiling(this.GetPropertyValue(SimulationProperties.StarSystem.BaseTurnsBeforeAutomatedShipRequest));
      }
    }

    public bool HasReachedMaximumIncomingShips
    {
      get
      {
        float incomingAutomatedShips = this.GetPropertyValue(SimulationProperties.StarSystem.IncomingAutomatedShips);
        float maximumIncomingAutomatedShips = this.GetPropertyValue(SimulationProperties.StarSystem.MaximumIncomingAutomatedShips);
        // Full when the incoming count reaches the maximum; for example 2 incoming with a maximum
        // of 2 gives true, and a maximum of 0 is always full.
        return incomingAutomatedShips >= maximumIncomingAutomatedShips;
      }
    }

    /// <summary>
    /// Determines whether this instance can send migration to the specified outpost.
    /// </summary>
    /// <param name="outpost">The outpost.</param>
    /// <param name="failureInfos">The failure infos.</param>
    /// <returns>
    /// <c>true</c> if this instance can send migration to the specified outpost; otherwise, <c>false</c>.
    /// </returns>
    public bool CanEmigrateToOutpost(ColonizedStarSystem outpost, List<FailureInfo> failureInfos = null)
    {
      if (outpost == null || outpost.Destroyed || outpost.State != StarSystemState.Outpost)
      {
        FailureInfo.Add(FailureFlags.StarSystemStateIsntOutpost, failureInfos);
        return false;
      }

      // An outpost with no population type left to grow is refused without recording a failure
      // reason.
      if (outpost.PopulationTypesWhichShouldGrowCount == 0)
      {
        return false;
      }
      //If system is full, no immigration :(
      if(outpost.GetPropertyValue(SimulationProperties.StarSystem.SystemGrowthStock) >= 
        outpost.GetPropertyValue(SimulationProperties.StarSystem.MaximumSystemGrowthStock))
      {
        FailureInfo.Add(FailureFlags.SystemPopulationFull, failureInfos);
        return false;
      }
      // Checks on the outpost come first; the source-side checks then run against the outpost's
      // node and owning empire.
      return this.CanEmigrateToOutpost(outpost.Node, outpost.empire, failureInfos);
    }

    /// <summary>
    /// Determines whether this instance can send migration to the specified node.
    /// </summary>
    /// <param name="node">The node.</param>
    /// <param name="failureInfos">The failure infos.</param>
    /// <returns>
    /// <c>true</c> if this instance can send migrate to the specified node; otherwise, <c>false</c>.
    /// </returns>
    public bool CanEmigrateToOutpost(GameNode node, Empire empire, List<FailureInfo> failureInfos = null)
    {
      // Destroyed and same-node cases are refused without recording a failure reason.
      if (this.Destroyed)
      {
        return false;
      }

      if (this.Node == node)
      {
        return false;
      }

      if (this.empire.HasGhostSystems)
      {
        FailureInfo.Add(FailureFlags.EmpireCannotColonize, failureInfos);
        return false;
      }

      // Exploited colonies can't migrate to outposts
      if (this is ExploitedStarSystem)
      {
        FailureInfo.Add(FailureFlags.EmpireCannotColonize, failureInfos);
        return false;
      }

      if (this.State != StarSystemState.Colony)
      {
        FailureInfo.Add(FailureFlags.StarSystemStateIsntColony, failureInfos);
        return false;
      }

      // The path is searched with the outpost empire's pathfinding data, from this system to the
      // node, and with closed borders ignored.
      PathfindingData pathfindingData = new PathfindingData(empire);
      PathfindingRequestSettings requestSettings = new PathfindingRequestSettings(PathfindingFlags.IgnoreCloseBorder, 0);
      IPathfindingService pathfindingService = Cyrotor.Unity.Framework.Services.GetService<IPathfindingService>();
      Game.AssertNotNull(pathfindingService);
      if (!pathfindingService.CanFindValidPath(pathfindingData, this.NodePosition, node.NodePosition, requestSettings))
      {
        FailureInfo.Add(FailureFlags.CannotSeeValidPath, Movement.FreeMovementDescriptorName, failureInfos);
        return false;
      }

      // The lock check comes after the path search, so a locked node with no path reports only the
      // path failure.
      if (node.IsLocked || this.Node.IsLocked)
      {
        FailureInfo.Add(FailureFlags.SystemIsBeingFrozen, failureInfos);
        return false;
      }

      if (this.MovablePopulationCount < 1)
      {
        FailureInfo.Add(FailureFlags.SystemGrowthEmpty, failureInfos);
        return false;
      }

      if (this.IsBeingInvaded)
      {
        FailureInfo.Add(FailureFlags.SystemIsBeingInvaded, failureInfos);
        return false;
      }

      if (this.IsBeingBlockaded)
      {
        FailureInfo.Add(FailureFlags.SystemIsBeingBlockaded, failureInfos);
        return false;
      }

      return true;
    }

    /// <summary>
    /// Determines whether this instance can send migration to the specified node.
    /// </summary>
    /// <param name="node">The node.</param>
    /// <param name="pathCost">The path cost computed with source unit path cost heuristic.</param>
    /// <returns>
    /// <c>true</c> if this instance can send migrate to the specified node; otherwise, <c>false</c>.
    /// </returns>
    public bool CanImmigrateFromNode(GameNode node, out float pathCost)
    {
      // pathCost stays float.MaxValue on every failed path, so callers can compare it without
      // checking the result first.
      pathCost = float.MaxValue;

      if (this.Destroyed)
      {
        return false;
      }

      if (this.State == StarSystemState.Lost)
      {
        return false;
      }

      // Ghost colonies can't migrate to outposts
      if (this.State == StarSystemState.Ghost)
      {
        return false;
      }

      // GhostEmpire cannot receive or give anything
      if (this.empire.HasGhostSystems)
      {
        return false;
      }

      // Exploited colonies can't migrate to outposts
      if (this is ExploitedStarSystem)
      {
        return false;
      }

      PathfindingData pathfindingData = new PathfindingData(this.empire);
      PathfindingRequestSettings requestSettings = new PathfindingRequestSettings(PathfindingFlags.IgnoreCloseBorder, 0);
      IPathfindingService pathfindingService = Cyrotor.Unity.Framework.Services.GetService<IPathfindingService>();
      Game.AssertNotNull(pathfindingService);
      // Unlike CanEmigrateToOutpost, the path runs from the node to this system and uses this
      // system's empire data.
      GalaxyPath galaxyPath = pathfindingService.FindPath(pathfindingData, node.NodePosition, this.NodePosition, requestSettings);
      if (galaxyPath == null)
      {
        return false;
      }

      if (node.IsLocked || this.Node.IsLocked)
      {
        return false;
      }

      // The reported cost is that of the path that was found.
      pathCost = galaxyPath.PathCost;
      return true;
    }

    /// <summary>
    /// Determines whether this instance can immigrate from the specified node.
    /// </summary>
    /// <param name="node">The node.</param>
    /// <returns>
    /// <c>true</c> if this instance can send migrate to the specified node; otherwise, <c>false</c>.
    /// </returns>
    public bool CanImmigrateFromNode(GameNode node)
    {
      if (this.Destroyed)
      {
        return false;
      }

      if (this.State == StarSystemState.Lost)
      {
        return false;
      }

      // Ghost colonies can't migrate to outposts
      if (this.State == StarSystemState.Ghost)
      {
        return false;
      }

      // GhostEmpire cannot receive or give anything
      if (this.empire.HasGhostSystems)
      {
        return false;
      }

      // Exploited colonies can't migrate to outposts
      if (this is ExploitedStarSystem)
      {
        return false;
      }

      // This overload checks both locks before the path search and only asks whether a path
      // exists, without computing its cost.
      if (node.IsLocked)
      {
        return false;
      }

      if (this.Node.IsLocked)
      {
        return false;
      }

      PathfindingData pathfindingData = new PathfindingData(this.empire);
      PathfindingRequestSettings requestSettings = new PathfindingRequestSettings(PathfindingFlags.IgnoreCloseBorder, 0);
      IPathfindingService pathfindingService = Cyrotor.Unity.Framework.Services.GetService<IPathfindingService>();
      Game.AssertNotNull(pathfindingService);

      return pathfindingService.CanFindValidPath(pathfindingData, node.NodePosition, this.NodePosition, requestSettings);
    }

    #endregion
}
