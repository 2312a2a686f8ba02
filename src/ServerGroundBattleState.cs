/*
 * Base of the server-side ground battle's finite states. Each state holds the ServerGroundBattle
 * it drives. On entry it logs the battle GUID, the concrete state type and any parameters joined
 * by commas. On dispose it lets go of the battle.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using System;
using System.Text;

public abstract class ServerGroundBattleState : FiniteState, System.IDisposable {
    protected bool disposed;

    private StringBuilder stringBuilder = new StringBuilder();

    public ServerGroundBattleState(ServerGroundBattle serverGroundBattle) {
        this.ServerGroundBattle = serverGroundBattle;
    }

    public ServerGroundBattle ServerGroundBattle {
        get;
        private set;
    }

    public override void Begin(params object[] parameters) {
        base.Begin(parameters);
        if (parameters != null && parameters.Length > 0) {
            // The builder is reused across entries and cleared here. For parameters
            // (AttackerVictory, 3) the log shows "Parameters: AttackerVictory, 3".
            this.stringBuilder.Length = 0;
            this.stringBuilder.Append(parameters[0].ToString());
            for (int i = 1; i < parameters.Length; i++) {
                this.stringBuilder.AppendFormat(", {0}", parameters[i].ToString());
            }
            Game.Log("ServerGroundBattle#{0} Entering {1} (Parameters: {2})", new object[] { this.ServerGroundBattle.GUID, base.GetType(), this.stringBuilder });
        }
        else {
            Game.Log("ServerGroundBattle#{0} Entering {1}", new object[] { this.ServerGroundBattle.GUID, base.GetType() });
        }
    }

    #region IDisposable

    public void Dispose() {
        this.Dispose(true);
    }

    #endregion

    public override string ToString() {
        // Returns the concrete state's type name, not "ServerGroundBattleState".
        return base.GetType().ToString();
    }

    #region Protected Methods

    protected virtual void Dispose(bool disposing) {
        // Only a call with disposing true sets the flag and clears the battle. A call with false
        // does nothing, and a later true call still runs.
        if (this.disposed) {
            return;
        }
        if (disposing) {
            this.ServerGroundBattle = null;
            this.disposed = true;
        }
    }

    #endregion
}
