/*
 * Processes an order that offers a hero on the market. It marks the hero unavailable in the
 * academy, then builds and registers a ship design from the design reference in the hero
 * definition. Next it creates the hero's ship and the hero, wraps the hero in a TradableHero and
 * hands it to the trading management service. Only when collection succeeds is the hero spawn
 * cooldown reset to its base value.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;

public partial class GameClient : GameInterface, IGameClient
{
    private IEnumerator PutHeroOnMarketProcessor(OrderPutHeroOnMarket order)
    {
        Academy academy = Game.Academy;

        Game.AssertNotNull(academy);

        // This runs before any check below, so an early yield break still leaves the hero
        // unavailable in the academy.
        academy.MakeHeroUnavailable(order.HeroDefinition.Name);

        // The design is created empty and loaded, then filled from the definition found below, and
        // it is registered only after that build step.
        ShipDesign shipDesign = new ShipDesign(order.ShipDesignGUID, order.ShipModel, 0u);
        shipDesign.Load();
        IDatabase<ShipDesignDefinition> shipDesignDefinitions = Databases.GetDatabase<ShipDesignDefinition>(false);
        ShipDesignDefinition shipDesignDefinition = null;
        if (!shipDesignDefinitions.TryGetValue(order.HeroDefinition.ShipDesignReference, out shipDesignDefinition))
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve ShipDesign {2}", new object[] { base.GetType(), order.GetType(), order.HeroDefinition.ShipDesignReference });
            yield break;
        }
        shipDesign.BuildShipDesignFromDefinition(shipDesignDefinition);

        IShipDesignRepositoryService shipDesignRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IShipDesignRepositoryService>();
        Game.AssertNotNull(shipDesignRepositoryService);
        shipDesignRepositoryService.Register(shipDesign);

        HeroShip heroShip = new HeroShip(order.ShipGUID);
        heroShip.Load();
        DepartmentOfDefense.ApplyShipDesignToShip(heroShip, shipDesign);

        // The hero gets the ship that already carries the design, plus the order's GUID and level
        // and an instance number from the academy.
        Hero hero = new Hero(order.HeroDefinition, order.HeroGUID, heroShip, order.HeroLevel, academy.GetHeroInstanceNumber(order.HeroDefinition));
        hero.Load();

        ITradingManagementService tradingManagementService = Services.GetService<ITradingManagementService>();
        Game.AssertNotNull(tradingManagementService);

        TradableHeroDefinition tradableHeroDefinition = TradableHeroDefinition.GetTradableDefinition(hero.Definition);
        if (tradableHeroDefinition == null)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve TradableDefinition", new object[] { base.GetType(), order.GetType() });
            yield break;
        }

        Tradable tradable = new TradableHero(order.UID, tradableHeroDefinition, hero);
        tradable.InitializeValue();

        if (!tradingManagementService.TryCollectTradable(tradable))
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not collect {2}", new object[] { base.GetType(), order.GetType(), tradable });
            yield break;
        }

        // This line is reached only when every lookup and the collection above succeeded.
        tradingManagementService.HeroSpawnCooldown = tradingManagementService.BaseHeroSpawnCooldown;
    }
}
