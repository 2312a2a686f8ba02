/*
 * Handles orders that move colonized star systems between empires or change their state: buyouts,
 * captures after a ground battle or by influence, choosing which colony feeds an outpost through
 * migration, and setting a system's state. Each order has a preprocessor that returns false to
 * reject it and an IEnumerator processor that applies it. Processors look entities up again by
 * GUID rather than reuse the preprocessor's lookup, and read values the preprocessor stored on the
 * order, such as BuyoutCost. The buyout preprocessor posts a follow-up capture or consume order,
 * so ownership changes through that second order. Both capture processors raise events for the old
 * owner, yield to the shared owner swap, then find the new owner's system by node position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public partial class DepartmentOfTheInterior : Agency, IPopulationOwner<Population>, IRebellionProvider, IRepositoryService<SpaceRoots>, IGameStateUpdatable<GameServerState_Turn_Finished>, IGameStateUpdatable<GameServerState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Finished>, IEnumerable<SpaceRoots>, IEnumerable
{
    /// <summary>
    /// Validates a buyout and, if it passes, stores the cost on the order and posts the follow-up
    /// order. Cheap index checks run before the repository and treasury lookups.
    /// </summary>
    private bool BuyoutSystemPreprocessor(OrderBuyoutSystem order)
    {
        // Buying out your own system is rejected first. For example, empire 2 ordering a buyout
        // with OldOwnerEmpireIndex 2 fails here.
        if (base.Empire.Index == order.OldOwnerEmpireIndex)
        {
            global::Game.LogWarning("The old owner must be an other empire that the current owner.");
            return false;
        }
        IGameService service = Services.GetService<IGameService>();
        global::Game.AssertNotNull(service);
        Game game = service.Game as Game;
        global::Game.AssertNotNull(game);
        // Guards the array access below. With four empires, indices 0 to 3 pass, while -1 or 4 are
        // rejected.
        if (order.OldOwnerEmpireIndex < 0 || order.OldOwnerEmpireIndex >= game.Empires.Length)
        {
            global::Game.LogWarning("Invalid old owner empire index ({0}).", order.OldOwnerEmpireIndex);
            return false;
        }
        Empire empire = game.Empires[order.OldOwnerEmpireIndex];
        // The ability is checked from this empire toward the old owner. Without it the order fails
        // before the system is looked up.
        if (!DepartmentOfForeignAffairs.HasDiplomaticAbility(this.Empire, empire, DiplomaticAbilityDefinition.Names.CaptureSystemsWithInfluence))
        {
            global::Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: DiplomaticAbility '{2}' required", new object[]
            {
                base.Empire,
                order.GetType(),
                DiplomaticAbilityDefinition.Names.CaptureSystemsWithInfluence
            });
            return false;
        }
        ColonizedStarSystem colonizedStarSystem;
        if (!this.gameEntityRepository.Target.TryGetValue<ColonizedStarSystem>(order.ColonizedStarSystemGUID, out colonizedStarSystem))
        {
            global::Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[]
            {
                base.Empire,
                order.GetType(),
                order.ColonizedStarSystemGUID
            });
            return false;
        }
        // Only systems whose CanBeConverted is true can be bought, which matches the check the
        // influence capture preprocessor repeats later.
        if (!colonizedStarSystem.CanBeConverted)
        {
            global::Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: the system cannot be converted.", new object[]
            {
                base.Empire,
                order.GetType()
            });
            return false;
        }
        // Free orders skip the treasury check entirely, and the processor also skips the deduction
        // when Free is set.
        if (!order.Free)
        {
            float buyoutCost;
            if (!this.departmentOfTheTreasury.CanBuyout(colonizedStarSystem, order.ResourceName, out buyoutCost, null))
            {
                global::Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Cannot buyout {2}", new object[]
                {
                    base.Empire,
                    order.GetType(),
                    colonizedStarSystem
                });
                return false;
            }
            // Stored on the order so the processor deducts exactly this computed amount instead of
            // recomputing it.
            order.BuyoutCost = buyoutCost;
        }
        // When CanColonize is false an OrderConsumeInfluencedSystemPopulation is posted, otherwise
        // an OrderCaptureStarSystemWithInfluence. Both take the old owner index, the system and
        // this empire, and both are posted while this order is still being preprocessed.
        if (!this.CanColonize)
        {
            Order consumeOrder = new OrderConsumeInfluencedSystemPopulation(order.OldOwnerEmpireIndex, colonizedStarSystem, this.Empire);
            this.Empire.PlayerControllers.Server.PostOrder(consumeOrder);
        }
        else
        {
            Order captureOrder = new OrderCaptureStarSystemWithInfluence(order.OldOwnerEmpireIndex, colonizedStarSystem, this.Empire);
            this.Empire.PlayerControllers.Server.PostOrder(captureOrder);
        }
        return true;
    }

    /// <summary>
    /// Charges the stored cost and raises EventSystemBuyout. The change of owner comes from the
    /// order posted by the preprocessor, not from here.
    /// </summary>
    private IEnumerator BuyoutSystemProcessor(OrderBuyoutSystem order)
    {
        ColonizedStarSystem colonizedStarSystem;
        if (!this.gameEntityRepository.Target.TryGetValue<ColonizedStarSystem>(order.ColonizedStarSystemGUID, out colonizedStarSystem))
        {
            global::Cyrotor.Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[]
            {
                base.Empire,
                order.GetType(),
                order.ColonizedStarSystemGUID
            });
            yield break;
        }
        // The amount is negated, so a BuyoutCost of 150 asks the treasury to remove 150 of the
        // named resource from the empire. A failed transfer is logged and execution continues to
        // the notification.
        if (!order.Free && !this.departmentOfTheTreasury.TryTransferResources(base.Empire.SimulationObject, order.ResourceName, -order.BuyoutCost))
        {
            global::Cyrotor.Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Cannot afford {2} {3}", new object[]
            {
                base.Empire,
                order.GetType(),
                order.BuyoutCost,
                order.ResourceName
            });
        }
        this.eventService.Target.Notify(new EventSystemBuyout(this.Empire, colonizedStarSystem));
        yield break;
    }

    /// <summary>
    /// Ground-battle captures add no checks of their own beyond the shared owner-swap validation.
    /// </summary>
    private bool CaptureStarSystemWithGroundBattlePreprocessor(OrderCaptureStarSystemWithGroundBattle order)
    {
        return this.SwapColonizedStarSystemOwnerPreprocessor(order);
    }

    /// <summary>
    /// Runs on the losing empire's department. It raises loss and score events, records war
    /// compensation, updates pirate and mothership data, yields to the owner swap, then applies
    /// invasion descriptors to both sides and raises the winner's event.
    /// </summary>
    private IEnumerator CaptureStarSystemWithGroundBattleProcessor(OrderCaptureStarSystemWithGroundBattle order)
    {
        global::Game.AssertNotNull(this.starSystems);
        // Searches only this department's own systems, so the order must reach the current owner.
        // A GUID held by another empire gives null and ends the coroutine.
        ColonizedStarSystem colonizedStarSystem = this.starSystems.Find((ColonizedStarSystem match) => match.GUID == order.ColonizedStarSystemGUID);
        if (colonizedStarSystem == null)
        {
            global::Game.LogError("Can't retrieve the colonized star system from the owner department of the interior.");
            yield break;
        }
        IGameService service = Services.GetService<IGameService>();
        global::Game.AssertNotNull(service);
        Game game = service.Game as Game;
        global::Game.AssertNotNull(game);
        if (order.NewOwnerEmpireIndex < 0 || order.NewOwnerEmpireIndex >= game.Empires.Length)
        {
            global::Game.LogError("Invalid new owner empire index ({0}).", new object[]
            {
                order.NewOwnerEmpireIndex
            });
            yield break;
        }
        // These are read before the swap so they stay available after it. The node position is the
        // key used afterward to find the new owner's copy of the system.
        Empire previousEmpire = colonizedStarSystem.Empire;
        Empire newOwnerEmpire = game.Empires[order.NewOwnerEmpireIndex];
        NodePosition position = colonizedStarSystem.NodePosition;
        // All events are skipped when the event service is missing or no longer alive. The capture
        // itself still proceeds.
        if (this.eventService != null && this.eventService.IsAlive)
        {
            this.eventService.Target.Notify(new EventSystemLostToGroundBattle(previousEmpire, colonizedStarSystem, newOwnerEmpire));
            // One PlanetLost event per colonized planet goes to the loser and one PlanetGained per
            // planet to the winner. Three colonized planets give three of each.
            for (int i = 0; i < colonizedStarSystem.PlanetsColonized.Count; i++)
            {
                this.eventService.Target.Notify(new ScoreProviderEvent(previousEmpire, ScoreProviderEvent.PlanetLost));
            }
            for (int j = 0; j < colonizedStarSystem.PlanetsColonized.Count; j++)
            {
                this.eventService.Target.Notify(new ScoreProviderEvent(newOwnerEmpire, ScoreProviderEvent.PlanetGained));
            }
        }
        // Only when the ability holds between loser and winner and a war opposing them exists does
        // the loser's war group record this system's node for the loser.
        if (DepartmentOfForeignAffairs.HasDiplomaticAbility(previousEmpire, newOwnerEmpire, DiplomaticAbilityDefinition.Names.WarExhaustCompensation))
        {
            IDiplomaticWarRepositoryService diplomaticWarRepositoryService = Services.GetService<IDiplomaticWarRepositoryService>();
            WarInstance warInstance;
            if (diplomaticWarRepositoryService.TryGetWarInstanceOpposingEmpires(previousEmpire, newOwnerEmpire, out warInstance))
            {
                WarGroup warGroup = warInstance.GetWarGroup((WarGroup wg) => wg.Contains(previousEmpire));
                warGroup.RecordWarExhaustCompensation(colonizedStarSystem.Node, previousEmpire);
            }
        }
        PirateLair pirateLair = colonizedStarSystem as PirateLair;
        if (pirateLair != null)
        {
            // Adds one to the winner's PirateLairsDestroyed base value, for example 2 becomes 3.
            // Refresh follows so derived values see it before the pirate service is told.
            float propertyValue = newOwnerEmpire.GetPropertyValue(SimulationProperties.Empire.PirateLairsDestroyed);
            newOwnerEmpire.SetPropertyBaseValue(SimulationProperties.Empire.PirateLairsDestroyed, propertyValue + 1f);
            newOwnerEmpire.Refresh(false);
            IPiratesManagementService piratesManagementService = Services.GetService<IPiratesManagementService>();
            global::Game.AssertNotNull(piratesManagementService);
            piratesManagementService.NotifyLairInvaded(newOwnerEmpire);
        }
        ExploitedStarSystem exploitedStarSystem = colonizedStarSystem as ExploitedStarSystem;
        if (exploitedStarSystem != null)
        {
            // Records the winner's index on the mothership of an exploited system.
            exploitedStarSystem.Mothership.EmpireWhichWreckedIndex = newOwnerEmpire.Index;
        }
        // The swap's enumerator is yielded before anything reads the winner's side. Everything
        // below depends on the system the swap leaves in the winner's department.
        yield return this.SwapColonizedStarSystemOwnerProcessor(order);
        DepartmentOfTheInterior agency = newOwnerEmpire.GetAgency<DepartmentOfTheInterior>();
        // May be null. Both descriptor handling and the choice of final event branch on this.
        ColonizedStarSystem newStarSystem = agency.GetStarSystem(position, false);

        if (newStarSystem != null)
        {
            newStarSystem.WasStolen = true;
            if (newOwnerEmpire.Faction.MajorPopulationAffinity != null)
            {
                // Only factions with a major population affinity get population placed on the
                // captured system.
                agency.TransferPopulationOnStarSystem(newStarSystem, newOwnerEmpire.Faction.MajorPopulationAffinity.Affinity, 0, null, false, null);
            }
        }
        IDatabase<SimulationDescriptor> database = Cyrotor.Unity.Framework.Databases.GetDatabase<SimulationDescriptor>(false);
        SimulationDescriptor descriptor;
        if (newStarSystem != null)
        {
            // Invasion-effect descriptors already on the system are removed first, so only this
            // battle's attacker descriptors of that type remain. Names missing from the database
            // are logged and skipped, and one Refresh runs after all are added.
            newStarSystem.RemoveDescriptorByType(DepartmentOfTheInterior.InvasionEffectDescriptorType);
            for (int i = 0; i < order.AttackerDescriptors.Length; i++)
            {
                if (database.TryGetValue(order.AttackerDescriptors[i], out descriptor))
                {
                    newStarSystem.AddDescriptor(descriptor, false);
                }
                else
                {
                    Data.LogWarning("[GroundBattle] an InvasionEffect references the simulation descriptor {0}, which was not found in the database", new object[]
                    {
                        order.AttackerDescriptors[i]
                    });
                }
            }
            newStarSystem.Refresh(false);
        }
        // The old system object gets the defender descriptors only if the swap left it
        // undestroyed, after the same removal of existing invasion effects.
        if (colonizedStarSystem != null && !colonizedStarSystem.Destroyed)
        {
            colonizedStarSystem.RemoveDescriptorByType(DepartmentOfTheInterior.InvasionEffectDescriptorType);
            for (int i = 0; i < order.DefenderDescriptors.Length; i++)
            {
                if (database.TryGetValue(order.DefenderDescriptors[i], out descriptor))
                {
                    colonizedStarSystem.AddDescriptor(descriptor, false);
                }
                else
                {
                    Data.LogWarning("[GroundBattle] an InvasionEffect references the simulation descriptor {0}, which was not found in the database", new object[]
                    {
                        order.DefenderDescriptors[i]
                    });
                }
            }
            colonizedStarSystem.Refresh(false);
            // After the refresh the defending system is expected to be Lost. Any other state is
            // only logged; nothing is changed.
            if (colonizedStarSystem.State != StarSystemState.Lost)
            {
                Cyrotor.Diagnostics.LogError("CaptureStarSystemWithGroundBattle: defending system #{0} seems to not have been destroyed", new object[]
                {
                    colonizedStarSystem.GUID
                });
            }
        }
        if (this.eventService != null && this.eventService.IsAlive)
        {
            // With a new system the winner gets EventSystemGainedFromGroundBattle. Otherwise the
            // star system node is fetched from the positioning service by the saved position, and
            // EventGroundBattleWon is raised for it.
            if (newStarSystem != null)
            {
                this.eventService.Target.Notify(new EventSystemGainedFromGroundBattle(newOwnerEmpire, newStarSystem, previousEmpire));
            }
            else
            {
                global::Game.Assert(this.positioningService != null && this.positioningService.IsAlive);
                StarSystemNode starSystemNode = this.positioningService.Target.GetGameNode(position) as StarSystemNode;
                global::Game.AssertNotNull(starSystemNode);
                this.eventService.Target.Notify(new EventGroundBattleWon(newOwnerEmpire, starSystemNode, previousEmpire));
            }
        }
        yield break;
    }

    /// <summary>
    /// The system must be in this department's list and convertible before the shared swap
    /// validation runs.
    /// </summary>
    private bool CaptureStarSystemWithInfluencePreprocessor(OrderCaptureStarSystemWithInfluence order)
    {
        global::Game.AssertNotNull(this.starSystems);
        ColonizedStarSystem colonizedStarSystem = this.starSystems.Find((ColonizedStarSystem match) => match.GUID == order.ColonizedStarSystemGUID);
        if (colonizedStarSystem == null)
        {
            global::Game.LogError("[{0}] {1} preprocessor failed: Can't retrieve the colonized star system from the owner department of the interior.", new object[]
            {
                this.Empire,
                order.GetType()
            });
            return false;
        }
        if (!colonizedStarSystem.CanBeConverted)
        {
            global::Game.LogError("[{0}] {1} preprocessor failed: the system cannot be converted.", new object[]
            {
                this.Empire,
                order.GetType()
            });
            return false;
        }
        return this.SwapColonizedStarSystemOwnerPreprocessor(order);
    }

    private IEnumerator CaptureStarSystemWithInfluenceProcessor(OrderCaptureStarSystemWithInfluence order)
    {
        // Because this is an iterator, the exception is thrown only when the enumeration first
        // starts, not when the method is called.
        if (order == null)
        {
            throw new ArgumentNullException("order");
        }
        global::Game.AssertNotNull(this.starSystems);
        ColonizedStarSystem colonizedStarSystem = this.starSystems.Find((ColonizedStarSystem match) => match.GUID == order.ColonizedStarSystemGUID);
        if (colonizedStarSystem == null)
        {
            global::Game.LogError("[{0}] {1} preprocessor failed: Can't retrieve the colonized star system from the owner department of the interior.", new object[]
            {
                this.Empire,
                order.GetType()
            });
            yield break;
        }
        // Convertibility is checked again at processing time. A failure ends the coroutine without
        // changing ownership.
        if (!colonizedStarSystem.CanBeConverted)
        {
            global::Game.LogError("[{0}] {1} preprocessor failed: the system cannot be converted.", new object[]
            {
                this.Empire,
                order.GetType()
            });
            yield break;
        }
        IGameService service = Services.GetService<IGameService>();
        global::Game.AssertNotNull(service);
        Game game = service.Game as Game;
        global::Game.AssertNotNull(game);
        if (order.NewOwnerEmpireIndex < 0 || order.NewOwnerEmpireIndex >= game.Empires.Length)
        {
            global::Game.LogError("Invalid new owner empire index ({0}).", new object[]
            {
                order.NewOwnerEmpireIndex
            });
            yield break;
        }
        Empire previousEmpire = colonizedStarSystem.Empire;
        Empire newOwnerEmpire = game.Empires[order.NewOwnerEmpireIndex];
        NodePosition position = colonizedStarSystem.NodePosition;
        // Same event sequence as the ground-battle path, but with EventSystemLostToInfluence.
        // Nothing here touches pirate lairs or invasion descriptors.
        if (this.eventService != null && this.eventService.IsAlive)
        {
            this.eventService.Target.Notify(new EventSystemLostToInfluence(previousEmpire, colonizedStarSystem, newOwnerEmpire));
            for (int i = 0; i < colonizedStarSystem.PlanetsColonized.Count; i++)
            {
                this.eventService.Target.Notify(new ScoreProviderEvent(previousEmpire, ScoreProviderEvent.PlanetLost));
            }
            for (int j = 0; j < colonizedStarSystem.PlanetsColonized.Count; j++)
            {
                this.eventService.Target.Notify(new ScoreProviderEvent(newOwnerEmpire, ScoreProviderEvent.PlanetGained));
            }
        }
        if (DepartmentOfForeignAffairs.HasDiplomaticAbility(previousEmpire, newOwnerEmpire, DiplomaticAbilityDefinition.Names.WarExhaustCompensation))
        {
            IDiplomaticWarRepositoryService diplomaticWarRepositoryService = Services.GetService<IDiplomaticWarRepositoryService>();
            WarInstance warInstance;
            if (diplomaticWarRepositoryService.TryGetWarInstanceOpposingEmpires(previousEmpire, newOwnerEmpire, out warInstance))
            {
                WarGroup warGroup = warInstance.GetWarGroup((WarGroup wg) => wg.Contains(previousEmpire));
                warGroup.RecordWarExhaustCompensation(colonizedStarSystem.Node, previousEmpire);
            }
        }
        ExploitedStarSystem exploitedStarSystem = colonizedStarSystem as ExploitedStarSystem;
        if (exploitedStarSystem != null)
        {
            exploitedStarSystem.Mothership.EmpireWhichWreckedIndex = newOwnerEmpire.Index;
        }
        // Yields to the shared swap, after which the winner's system is found by the position
        // saved beforehand.
        yield return this.SwapColonizedStarSystemOwnerProcessor(order);
        DepartmentOfTheInterior agency = newOwnerEmpire.GetAgency<DepartmentOfTheInterior>();
        ColonizedStarSystem newStarSystem = agency.GetStarSystem(position, false);
        if (newStarSystem != null)
        {
            newStarSystem.WasStolen = true;
        }
        // A surviving old system object has SetFullOwnership(false) called on it.
        if (!colonizedStarSystem.Destroyed)
        {
            colonizedStarSystem.SetFullOwnership(false);
        }
        // Unlike the ground-battle path, there is no fallback event when no new system is found.
        if (this.eventService != null && this.eventService.IsAlive && newStarSystem != null)
        {
            this.eventService.Target.Notify(new EventSystemGainedFromInfluence(newOwnerEmpire, newStarSystem, previousEmpire));
        }
        yield break;
    }
    /// <summary>
    /// Checks that the outpost exists and is in the Outpost state, and that the chosen colony
    /// exists and passes CanEmigrateToOutpost for it.
    /// </summary>
    private bool ChangeOutpostGrowthProviderPreprocessor(OrderChangeOutpostGrowthProvider order)
    {
        ColonizedStarSystem colonizedStarSystem;
        if (!this.gameEntityRepository.Target.TryGetValue<ColonizedStarSystem>(order.OutpostGUID, out colonizedStarSystem))
        {
            global::Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[]
            {
                base.Empire,
                order.GetType(),
                order.OutpostGUID
            });
            return false;
        }
        if (colonizedStarSystem.State != StarSystemState.Outpost)
        {
            global::Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is not an Outpost", new object[]
            {
                base.Empire,
                order.GetType(),
                colonizedStarSystem
            });
            return false;
        }
        ColonizedStarSystem colony;
        if (!this.gameEntityRepository.Target.TryGetValue<ColonizedStarSystem>(order.ColonyGUID, out colony))
        {
            global::Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[]
            {
                base.Empire,
                order.GetType(),
                order.ColonyGUID
            });
            return false;
        }
        if (!colony.CanEmigrateToOutpost(colonizedStarSystem, null))
        {
            global::Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is not suitable for outpost migration", new object[]
            {
                base.Empire,
                order.GetType(),
                colony
            });
            return false;
        }
        return true;
    }

    /// <summary>
    /// Only the two lookups are repeated here. Outpost state and migration suitability are not
    /// re-checked before the provider is set.
    /// </summary>
    private IEnumerator ChangeOutpostGrowthProviderProcessor(OrderChangeOutpostGrowthProvider order)
    {
        ColonizedStarSystem colonizedStarSystem;
        if (!this.gameEntityRepository.Target.TryGetValue<ColonizedStarSystem>(order.OutpostGUID, out colonizedStarSystem))
        {
            global::Cyrotor.Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[]
            {
                base.Empire,
                order.GetType(),
                order.OutpostGUID
            });
            yield break;
        }
        ColonizedStarSystem colony;
        if (!this.gameEntityRepository.Target.TryGetValue<ColonizedStarSystem>(order.ColonyGUID, out colony))
        {
            global::Cyrotor.Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[]
            {
                base.Empire,
                order.GetType(),
                order.ColonyGUID
            });
            yield break;
        }
        // Sets the colony that supplies growth through migration, then refreshes so simulation
        // values reflect the new provider.
        colonizedStarSystem.SetColonyWhichProvidesGrowthViaMigration(colony);
        colonizedStarSystem.Refresh(false);
        yield break;
    }
    /// <summary>
    /// Accepts any valid GUID that resolves to a ColonizedStarSystem with a target state other than
    /// None. No ownership or transition rule is checked here.
    /// </summary>
    private bool ChangeStarSystemStatePreprocessor(OrderChangeStarSystemState order)
    {
        if (!order.ColonizedStarSystemGUID.IsValid)
        {
            global::Game.LogError("Preprocessor failed because the system GUID is not valid.");
            return false;
        }
        IGameEntity gameEntity;
        if (!this.gameEntityRepository.Target.TryGetValue(order.ColonizedStarSystemGUID, out gameEntity))
        {
            global::Game.LogError("Preprocessor failed because the entity couldn't be found in the repository.");
            return false;
        }
        ColonizedStarSystem colonizedStarSystem = gameEntity as ColonizedStarSystem;
        if (colonizedStarSystem == null)
        {
            global::Game.LogError("Preprocessor failed because the entity is not a ColonizedStarSystem.");
            return false;
        }
        if (order.StarSystemState == StarSystemState.None)
        {
            global::Game.LogError("Preprocessor failed because the state 'None' is not valid at this point.");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Repeats the lookups, then sets the state, marks migration dirty and notifies the node, so
    /// the node hears of the change only after the new state is in place.
    /// </summary>
    private IEnumerator ChangeStarSystemStateProcessor(OrderChangeStarSystemState order)
    {
        if (!order.ColonizedStarSystemGUID.IsValid)
        {
            global::Game.LogError("Processor failed because the system GUID is not valid.");
            yield break;
        }
        IGameEntity gameEntity;
        if (!this.gameEntityRepository.Target.TryGetValue(order.ColonizedStarSystemGUID, out gameEntity))
        {
            global::Game.LogError("Processor failed because the entity couldn't be found in the repository.");
            yield break;
        }
        ColonizedStarSystem colonizedStarSystem = gameEntity as ColonizedStarSystem;
        if (colonizedStarSystem == null)
        {
            global::Game.LogError("Processor failed because the entity is not a ColonizedStarSystem.");
            yield break;
        }
        colonizedStarSystem.SetState(order.StarSystemState);
        colonizedStarSystem.SetMigrationDirty();
        colonizedStarSystem.Node.NotifyColonizationChanged();
        yield break;
    }
}
