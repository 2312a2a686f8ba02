// Many files use the framework's common types without the using line for their namespace.
global using Cyrotor;
global using Cyrotor.Unity.Framework;
global using Cyrotor.Unity.Game;
global using Cyrotor.Unity.Game.Orders;
global using Cyrotor.Unity.Simulation;
global using Cyrotor.Unity.Event;
global using Cyrotor.Unity.Gui;
global using Cyrotor.Unity.Session;
// Unqualified Order is the empire order; the framework's base order is written Cyrotor.Unity.Game.Orders.Order.
global using Order = Cyrotor.Unity.Game.Order;
