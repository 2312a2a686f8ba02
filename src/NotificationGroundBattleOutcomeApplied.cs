/*
 * Reports the outcome applied after a ground battle. Bind requires an outcome definition and
 * stores its name, the killed populations, destroyed improvements and loot, and whether the
 * notified empire was the attacker. The outcome's GUI element is looked up by name on first use
 * and cached. It supplies attacker or defender variants of the title and description, which are
 * given the node name and the instigator. The description can gain up to two extra lines, one for
 * losses and one for loot, built in a shared StringBuilder.
 */
using System.Text;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;

public class NotificationGroundBattleOutcomeApplied : NotificationOnGroundBattleOutcome
{
    /// <summary>
    /// Localization keys that wrap the assembled losses and loot text.
    /// </summary>
    private static readonly string LossesFormatKey = "%GroundBattleOutcomeResultLossesFormat";

    private static readonly string LootFormatKey = "%GroundBattleOutcomeResultLootFormat";

    private GroundBattleOutcomeGuiElement selectedOutcomeGuiElement;

    /// <summary>
    /// Reused across GetDescription calls; each section sets its Length to 0 before appending.
    /// </summary>
    private StringBuilder stringBuilder = new StringBuilder();

    private StaticString privateSelectedOutcome;

    public NotificationGroundBattleOutcomeApplied()
    {
        base.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
        Gui.AssertNotNull(base.NotificationWindow);
    }

    public StaticString SelectedOutcome
    {
        get
        {
            return privateSelectedOutcome;
        }
        private set
        {
            privateSelectedOutcome = value;
        }
    }

    /// <summary>
    /// Resolved from SelectedOutcome on first read and never reset, so it reflects the outcome that
    /// was current when it was first used.
    /// </summary>
    public GroundBattleOutcomeGuiElement SelectedOutcomeGuiElement
    {
        get
        {
            if (this.selectedOutcomeGuiElement == null)
            {
                this.selectedOutcomeGuiElement = (Gui.GetGuiElement(this.SelectedOutcome) as GroundBattleOutcomeGuiElement);
            }
            return this.selectedOutcomeGuiElement;
        }
    }

    public int KilledPopulations { get; private set; }

    public int DestroyedImprovements { get; private set; }

    public ResourceStock[] Loot { get; private set; }

    public bool IsAttacker { get; private set; }

    public override bool Bind(GameEvent gameEvent)
    {
        if (!base.Bind(gameEvent))
        {
            return false;
        }
        EventGroundBattleOutcomeApplied eventGroundBattleOutcomeApplied = gameEvent as EventGroundBattleOutcomeApplied;
        if (eventGroundBattleOutcomeApplied == null)
        {
            Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
            {
                base.GetType().ToString(),
                gameEvent.GetType().ToString()
            });
            return false;
        }
        // An event without an outcome definition gives nothing to display, so binding fails
        // without logging.
        if (eventGroundBattleOutcomeApplied.GroundBattleOutcomeDefinition == null)
        {
            return false;
        }
        this.SelectedOutcome = eventGroundBattleOutcomeApplied.GroundBattleOutcomeDefinition.Name;
        this.DestroyedImprovements = eventGroundBattleOutcomeApplied.DestroyedImprovements;
        this.KilledPopulations = eventGroundBattleOutcomeApplied.KilledPopulations;
        this.Loot = eventGroundBattleOutcomeApplied.Loot;
        // Compares the notified empire with the battle's attacker so that the texts can take the
        // attacker or defender side.
        this.IsAttacker = (eventGroundBattleOutcomeApplied.Empire == eventGroundBattleOutcomeApplied.GroundBattle.AttackerEmpire);
        return true;
    }

    /// <summary>
    /// Uses the attacker or defender title key and passes the node's localized name and the
    /// instigator text as arguments.
    /// </summary>
    public override string GetTitle()
    {
        StaticString title;
        if (this.IsAttacker)
        {
            title = this.SelectedOutcomeGuiElement.AttackerTitle;
        }
        else
        {
            title = this.SelectedOutcomeGuiElement.DefenderTitle;
        }
        return Gui.Localize(title, new object[]
        {
            this.GameNode.LocalizedName,
            this.InstigatorToString
        });
    }

    public override string GetDescription()
    {
        // Uses the attacker or defender description key, with the node name and instigator
        // highlighted.
        StaticString description;
        if (this.IsAttacker)
        {
            description = this.SelectedOutcomeGuiElement.AttackerDescription;
        }
        else
        {
            description = this.SelectedOutcomeGuiElement.DefenderDescription;
        }
        string descriptionText = Gui.Localize(description, new object[]
        {
            Gui.HighlightText(this.GameNode.LocalizedName),
            Gui.HighlightText(this.InstigatorToString)
        });
        // Builds the losses line from population and improvement counts; zero counts are skipped.
        // Two spaces separate the entries, and a non-breaking space keeps each number with its
        // tag, e.g. 3 killed and 0 destroyed gives only the highlighted 3 followed by the
        // population tag.
        this.stringBuilder.Length = 0;
        if (this.KilledPopulations > 0)
        {
            this.stringBuilder.AppendFormat("{0}\u00A0[population]", Gui.HighlightText(this.KilledPopulations.ToString()));
        }
        if (this.DestroyedImprovements > 0)
        {
            if (this.stringBuilder.Length > 0)
            {
                this.stringBuilder.Append("  ");
            }
            this.stringBuilder.AppendFormat("{0}\u00A0#E3BDAC#[improvement]#REVERT#", Gui.HighlightText(this.DestroyedImprovements.ToString()));
        }
        string lossesText = string.Empty;
        // The losses key is localized only when at least one count was positive, so no empty
        // losses line is added.
        if (this.stringBuilder.Length > 0)
        {
            lossesText = Gui.Localize(NotificationGroundBattleOutcomeApplied.LossesFormatKey, new object[]
            {
                this.stringBuilder
            });
        }
        if (!string.IsNullOrEmpty(lossesText))
        {
            descriptionText = descriptionText + "\n" + lossesText;
        }
        this.stringBuilder.Length = 0;
        // Loot must be set by Bind or loading before this runs, because its Length is read
        // directly.
        if (this.Loot.Length > 0)
        {
            for (int i = 0; i < this.Loot.Length; i++)
            {
                // Amounts below 10 request one decimal place and larger ones none, both with floor
                // rounding.
                string amountText = Gui.FormatAmount(this.Loot[i].Stock, true, Gui.Rounding.Floor, false, (this.Loot[i].Stock < 10f) ? 1 : 0);
                string resourceSymbol = Gui.GetSymbolString(this.Loot[i].ResourceName, true, false);
                if (this.stringBuilder.Length > 0)
                {
                    this.stringBuilder.Append("  ");
                }
                this.stringBuilder.AppendFormat("{0}\u00A0{1}", Gui.HighlightText(amountText), resourceSymbol);
            }
        }
        string lootText = string.Empty;
        // The loot line is added only when there is at least one loot entry, following the losses
        // line when that exists.
        if (this.stringBuilder.Length > 0)
        {
            lootText = Gui.Localize(NotificationGroundBattleOutcomeApplied.LootFormatKey, new object[]
            {
                this.stringBuilder
            });
        }
        if (!string.IsNullOrEmpty(lootText))
        {
            descriptionText = descriptionText + "\n" + lootText;
        }
        return descriptionText;
    }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);

        // The outcome name and both counts are kept as attributes; the GUI element is found again
        // from the name on first use.
        SelectedOutcome = serializer.SerializeAttribute<StaticString>("SelectedOutcome", this.SelectedOutcome);
        this.DestroyedImprovements = serializer.SerializeAttribute<int>("DestroyedImprovements", this.DestroyedImprovements);
        this.KilledPopulations = serializer.SerializeAttribute<int>("KilledPopulations", this.KilledPopulations);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        // Loot is an array of resource stocks, so it is saved as an element rather than as an
        // attribute.
        this.Loot = serializer.SerializeElement<ResourceStock>("Loot", this.Loot);
    }
}
