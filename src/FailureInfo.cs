/// <summary>
/// Records why an action or check failed as a flag with optional data, and offers static helpers
/// that build, query, sort and print lists of these records without failing on a null list. Callers
/// may pass a null List&lt;FailureInfo&gt; when they do not want the reasons: every Add, AddFlags,
/// Remove, Merge, Clear and Sort helper then does nothing, Count returns 0 and ContainsFlag returns
/// false, so the same checks can run either way. The constructors chain so that each one sets the
/// flag first, then a parameter, then the cost context and then the priority. A cost array is
/// stored as the parameter. Format joins the text of the entries that are not ignorable with ", ",
/// using one shared builder under a lock.
/// </summary>
public class FailureInfo {
    /// <summary>
    /// Flag constants callers can compare against Flag; DiscardFlag and DisableFlag also appear in
    /// IgnorableFlags, while TechnologyFlag does not.
    /// </summary>
    public static readonly Cyrotor.StaticString DiscardFlag = (Cyrotor.StaticString)"Discard";
    public static readonly Cyrotor.StaticString DisableFlag = (Cyrotor.StaticString)"Disable";
    public static readonly Cyrotor.StaticString TechnologyFlag = (Cyrotor.StaticString)"Technology";
    /// <summary>
    /// The flags IsIgnorable matches; entries with them are skipped by Format but still count in
    /// Count and ContainsFlag.
    /// </summary>
    private static readonly System.Collections.Generic.List<Cyrotor.StaticString> IgnorableFlags = new System.Collections.Generic.List<Cyrotor.StaticString> { (Cyrotor.StaticString)"Prerequisite", (Cyrotor.StaticString)"Discard", (Cyrotor.StaticString)"Disable", (Cyrotor.StaticString)"Enqueue" };
    /// <summary>
    /// One builder shared by every call to Format; the lock there keeps concurrent calls from
    /// mixing their text.
    /// </summary>
    private static readonly System.Text.StringBuilder StringBuilder = new System.Text.StringBuilder();
    public FailureInfo(Cyrotor.StaticString flag) {
        Flag = flag;
    }
    public FailureInfo(Cyrotor.StaticString flag, object parameter)
        : this(flag) {
        Parameter = parameter;
    }
    /// <summary>
    /// The costs array becomes Parameter, so ToString prints the array's own ToString after the
    /// flag.
    /// </summary>
    public FailureInfo(Cyrotor.StaticString flag, ICost[] costs, ICostResolutionContext costResolutionContext)
        : this(flag, (object)costs) {
        CostResolutionContext = costResolutionContext;
    }
    /// <summary>
    /// Wraps a single cost in a one-element array so both cost overloads store the same shape.
    /// </summary>
    public FailureInfo(Cyrotor.StaticString flag, ICost cost, ICostResolutionContext costResolutionContext)
        : this(flag, new[] { cost }, costResolutionContext) {
    }
    /// <summary>
    /// Constructors that take no priority leave it at 0; SortAscending and SortDescending order by
    /// it.
    /// </summary>
    public FailureInfo(int priority, Cyrotor.StaticString flag)
        : this(flag) {
        Priority = priority;
    }
    public FailureInfo(int priority, Cyrotor.StaticString flag, object parameter)
        : this(flag, parameter) {
        Priority = priority;
    }
    public FailureInfo(int priority, Cyrotor.StaticString flag, ICost[] costs, ICostResolutionContext costResolutionContext)
        : this(flag, costs, costResolutionContext) {
        Priority = priority;
    }
    public FailureInfo(int priority, Cyrotor.StaticString flag, ICost cost, ICostResolutionContext costResolutionContext)
        : this(flag, cost, costResolutionContext) {
        Priority = priority;
    }
    public Cyrotor.StaticString Flag { get; private set; }
    public int Priority { get; private set; }
    public object Parameter { get; private set; }
    public ICostResolutionContext CostResolutionContext { get; private set; }
    /// <summary>
    /// True when Flag is one of the four entries in IgnorableFlags.
    /// </summary>
    public bool IsIgnorable => IgnorableFlags.Contains(Flag);
    /// <summary>
    /// Adds the given instance as it is; unlike the flag overloads below, it makes no assert that
    /// the flag is non-empty.
    /// </summary>
    public static void Add(FailureInfo failureInfo, System.Collections.Generic.List<FailureInfo> failureInfos) {
        if (failureInfos != null) failureInfos.Add(failureInfo);
    }
    /// <summary>
    /// Adds one entry per prerequisite flag, each carrying the prerequisite's content as its
    /// parameter; for example, flags [A, B] give two entries that share one parameter, and a null
    /// flags array adds nothing.
    /// </summary>
    public static void Add(Cyrotor.Unity.Framework.Prerequisite prerequisite, System.Collections.Generic.List<FailureInfo> failureInfos) {
        if (failureInfos != null && prerequisite.Flags != null) {
            for (int i = 0; i < prerequisite.Flags.Length; i++) {
                failureInfos.Add(new FailureInfo(prerequisite.Flags[i], (object)prerequisite.PrerequisiteContent));
            }
        }
    }
    public static void Add(Cyrotor.StaticString flag, System.Collections.Generic.List<FailureInfo> failureInfos) {
        if (failureInfos != null) {
            // The assert runs only when a list is supplied, so an empty flag goes unnoticed when
            // the caller does not collect failures.
            Game.Assert(!Cyrotor.StaticString.IsNullOrEmpty(flag), "Invalid flag");
            failureInfos.Add(new FailureInfo(flag));
        }
    }
    public static void Add(Cyrotor.StaticString flag, object parameter, System.Collections.Generic.List<FailureInfo> failureInfos) {
        if (failureInfos != null) {
            Game.Assert(!Cyrotor.StaticString.IsNullOrEmpty(flag), "Invalid flag");
            failureInfos.Add(new FailureInfo(flag, parameter));
        }
    }
    public static void Add(Cyrotor.StaticString flag, ICost cost, ICostResolutionContext costResolutionContext, System.Collections.Generic.List<FailureInfo> failureInfos) {
        if (failureInfos != null) {
            Game.Assert(!Cyrotor.StaticString.IsNullOrEmpty(flag), "Invalid flag");
            failureInfos.Add(new FailureInfo(flag, cost, costResolutionContext));
        }
    }
    public static void Add(Cyrotor.StaticString flag, ICost[] costs, ICostResolutionContext costResolutionContext, System.Collections.Generic.List<FailureInfo> failureInfos) {
        if (failureInfos != null) {
            Game.Assert(!Cyrotor.StaticString.IsNullOrEmpty(flag), "Invalid flag");
            failureInfos.Add(new FailureInfo(flag, costs, costResolutionContext));
        }
    }
    public static void Add(int priority, Cyrotor.StaticString flag, object parameter, System.Collections.Generic.List<FailureInfo> failureInfos) {
        if (failureInfos != null) {
            Game.Assert(!Cyrotor.StaticString.IsNullOrEmpty(flag), "Invalid flag");
            failureInfos.Add(new FailureInfo(priority, flag, parameter));
        }
    }
    public static void Add(int priority, Cyrotor.StaticString flag, System.Collections.Generic.List<FailureInfo> failureInfos) {
        if (failureInfos != null) {
            Game.Assert(!Cyrotor.StaticString.IsNullOrEmpty(flag), "Invalid flag");
            failureInfos.Add(new FailureInfo(priority, flag));
        }
    }
    public static void Add(int priority, Cyrotor.StaticString flag, ICost[] costs, ICostResolutionContext costResolutionContext, System.Collections.Generic.List<FailureInfo> failureInfos) {
        if (failureInfos != null) {
            Game.Assert(!Cyrotor.StaticString.IsNullOrEmpty(flag), "Invalid flag");
            failureInfos.Add(new FailureInfo(priority, flag, costs, costResolutionContext));
        }
    }
    /// <summary>
    /// Each string is converted to a flag and routed through Add(FailureInfo, list), so a null list
    /// adds nothing and no empty-flag assert is made.
    /// </summary>
    public static void AddFlags(string[] flags, System.Collections.Generic.List<FailureInfo> failureInfos, object parameter = null) {
        if (flags == null) return;
        for (int i = 0; i < flags.Length; i++) {
            FailureInfo.Add(new FailureInfo((Cyrotor.StaticString)flags[i], parameter), failureInfos);
        }
    }
    public static void AddFlags(Cyrotor.StaticString[] flags, System.Collections.Generic.List<FailureInfo> failureInfos) {
        if (flags == null) return;
        for (int i = 0; i < flags.Length; i++) {
            FailureInfo.Add(new FailureInfo(flags[i]), failureInfos);
        }
    }
    public static void AddFlags(Cyrotor.StaticString[] flags, System.Collections.Generic.List<FailureInfo> failureInfos, object parameter) {
        if (flags == null) return;
        for (int i = 0; i < flags.Length; i++) {
            FailureInfo.Add(new FailureInfo(flags[i], parameter), failureInfos);
        }
    }
    public static void AddFlags(System.Collections.Generic.List<Cyrotor.StaticString> flags, System.Collections.Generic.List<FailureInfo> failureInfos, object parameter = null) {
        if (flags == null) return;
        for (int i = 0; i < flags.Count; i++) {
            FailureInfo.Add(new FailureInfo(flags[i], parameter), failureInfos);
        }
    }
    /// <summary>
    /// Walks backward so RemoveAt does not shift entries not yet visited; every matching entry
    /// goes, so [A, B, A] loses both A entries.
    /// </summary>
    public static void Remove(Cyrotor.StaticString flag, System.Collections.Generic.List<FailureInfo> failureInfos) {
        if (failureInfos != null) {
            for (int i = failureInfos.Count - 1; i >= 0; i--) {
                if (failureInfos[i].Flag == flag) {
                    failureInfos.RemoveAt(i);
                }
            }
        }
    }
    /// <summary>
    /// Appends the provider's entries to the receiver by reference, keeping their order and any
    /// duplicates; the provider is not changed.
    /// </summary>
    public static void Merge(System.Collections.Generic.List<FailureInfo> provider, System.Collections.Generic.List<FailureInfo> receiver) {
        if (provider == null || receiver == null) return;
        for (int i = 0; i < provider.Count; i++) {
            receiver.Add(provider[i]);
        }
    }
    /// <summary>
    /// Linear scan in which ignorable flags match like any other flag.
    /// </summary>
    public static bool ContainsFlag(Cyrotor.StaticString flag, System.Collections.Generic.List<FailureInfo> failureInfos) {
        if (failureInfos == null) return false;
        for (int i = 0; i < failureInfos.Count; i++) {
            if (failureInfos[i].Flag == flag) return true;
        }
        return false;
    }
    public static int Count(System.Collections.Generic.List<FailureInfo> failureInfos) {
        if (failureInfos == null) return 0;
        return failureInfos.Count;
    }
    public static void Clear(System.Collections.Generic.List<FailureInfo> failureInfos) {
        if (failureInfos != null) failureInfos.Clear();
    }
    public static void SortAscending(System.Collections.Generic.List<FailureInfo> failureInfos) {
        if (failureInfos == null) return;
        // List.Sort is not stable, so entries with equal priority may change their relative order.
        failureInfos.Sort((FailureInfo a, FailureInfo b) => a.Priority.CompareTo(b.Priority));
    }
    public static void SortDescending(System.Collections.Generic.List<FailureInfo> failureInfos) {
        if (failureInfos == null) return;
        // Negating the comparison reverses the order, so priorities 1, 5, 3 become 5, 3, 1.
        failureInfos.Sort((FailureInfo a, FailureInfo b) => -a.Priority.CompareTo(b.Priority));
    }
    public static string Format(System.Collections.Generic.List<FailureInfo> failureInfos) {
        // Returns empty text for a null list, and also when every entry is ignorable.
        if (failureInfos == null) return string.Empty;
        lock (StringBuilder) {
            // Resetting the length clears whatever the previous call left in the shared buffer.
            StringBuilder.Length = 0;
            for (int i = 0; i < failureInfos.Count; i++) {
                if (failureInfos[i].IsIgnorable) continue;
                // The separator goes before each kept entry after the first, so skipped entries
                // leave no stray commas; for example, X, Discard, Y with no parameters give "X,
                // Y".
                if (StringBuilder.Length > 0) {
                    StringBuilder.AppendFormat(", {0}", failureInfos[i]);
                } else {
                    StringBuilder.Append(failureInfos[i]);
                }
            }
            return StringBuilder.ToString();
        }
    }
    public override string ToString() {
        // Flag text, followed by a space and the parameter's text only when a parameter is set.
        return (string)Flag + (Parameter != null ? " " + Parameter.ToString() : string.Empty);
    }
}
