// Many files use the framework's common types without the using line for their namespace.
global using Cyrotor;
global using Cyrotor.Unity.Framework;
global using Cyrotor.Unity.Game;
global using Cyrotor.Unity.Game.Orders;
global using Cyrotor.Unity.Simulation;
global using Cyrotor.Unity.Event;
global using Cyrotor.Unity.Gui;
global using Cyrotor.Unity.Session;
