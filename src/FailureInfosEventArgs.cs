/// <summary>
/// Event data that carries a message and the list of failure records behind it; the list is stored
/// by reference.
/// </summary>
public class FailureInfosEventArgs : System.EventArgs {
    public FailureInfosEventArgs(string message, System.Collections.Generic.List<FailureInfo> failureInfos)
            : base() {
        this.Message = message;
        this.FailureInfos = failureInfos;
    }
    public string Message { get; private set; }
    public System.Collections.Generic.List<FailureInfo> FailureInfos { get; private set; }
}
