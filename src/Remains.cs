/*
 * Represents one remains entity placed on a planet: its definition, stored value, spawned anomaly
 * name and the localization parameters for its description. Saving splits the mixed object array
 * of parameters into three index-keyed maps by type (int, string, GUID), and loading rebuilds the
 * array from them. The planet is not saved and is reattached through Load. GetDescription turns
 * each parameter into text, while IsGreater and Release serve the outrank-and-remove flow in
 * RemainsDefinition.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

public class Remains : Cyrotor.Serialization.ISerializable, IGameEntity
{
    /// <summary>
    /// Index-to-value maps, one for each supported parameter type, that carry
    /// LocalizationParameters through serialization.
    /// </summary>
    private Dictionary<int, int> serializableIntParameters;
    private Dictionary<int, string> serializableStringParameters;
    private Dictionary<int, GameEntityGUID> serializableGUIDParameters;

    public Remains(GameEntityGUID guid, RemainsDefinition definition, Planet planet, int value, object[] localizationParameters, StaticString spawnedAnomalyName)
    {
        this.GUID = guid;
        this.Definition = definition;
        this.Planet = planet;
        this.Value = value;
        this.LocalizationParameters = localizationParameters;
        this.SpawnedAnomalyName = spawnedAnomalyName;
    }

    protected Remains()
    {
    }

    #region ISerializable

    public virtual void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        // Only GUID, Value and SpawnedAnomalyName are written as attributes; Planet is not saved
        // at all.
        this.GUID = serializer.SerializeAttribute<GameEntityGUID>("GUID", this.GUID);
        this.Value = serializer.SerializeAttribute<int>("Value", this.Value);
        this.SpawnedAnomalyName = serializer.SerializeAttribute<StaticString>("SpawnedAnomalyName", this.SpawnedAnomalyName);
    }

    public virtual void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        // The definition is written as a database reference and resolved back through the
        // RemainsDefinition database on load.
        this.Definition = serializer.SerializeElement<Cyrotor.Serialization.DatabaseElementSerializer<RemainsDefinition>>("Definition", new Cyrotor.Serialization.DatabaseElementSerializer<RemainsDefinition>
            (this.Definition, Databases.GetDatabase<RemainsDefinition>()));

        if (serializer.Mode == Serializer.SerializationMode.Load)
        {
            // The count is read first so the array keeps its saved length; any slot whose type was
            // not int, string or GUID stays null.
            int localizationParametersCount = serializer.SerializeElement<int>("LocalizationParametersCount", 0);
            this.LocalizationParameters = new object[localizationParametersCount];
            this.serializableIntParameters = serializer.SerializeElement<int, int>("LocalizationIntParameters", this.serializableIntParameters);
            this.serializableStringParameters = serializer.SerializeElement<int, string>("LocalizationStringParameters", this.serializableStringParameters);
            this.serializableGUIDParameters = serializer.SerializeElement<int, GameEntityGUID>("LocalizationGUIDParameters", this.serializableGUIDParameters);

            this.BuildParametersFromSerializableLists();
        }
        else
        {
            serializer.SerializeElement("LocalizationParametersCount", this.LocalizationParameters.Length);
            // The maps are built only on the first save and reused for later saves.
            if(this.serializableIntParameters == null)
                this.BuildSerializableParametersList();
            this.serializableIntParameters = serializer.SerializeElement<int, int>("LocalizationIntParameters", this.serializableIntParameters);
            this.serializableStringParameters = serializer.SerializeElement<int, string>("LocalizationStringParameters", this.serializableStringParameters);
            this.serializableGUIDParameters = serializer.SerializeElement<int, GameEntityGUID>("LocalizationGUIDParameters", this.serializableGUIDParameters);
        }
    }

    /// <summary>
    /// Puts each parameter in the map for its runtime type, keyed by its array index. Example:
    /// {"%Key", 3, guid} becomes string {0}, int {1} and GUID {2}. Nulls and other types are
    /// dropped.
    /// </summary>
    private void BuildSerializableParametersList()
    {
        this.serializableIntParameters = new Dictionary<int, int>();
        this.serializableStringParameters = new Dictionary<int, string>();
        this.serializableGUIDParameters = new Dictionary<int, GameEntityGUID>();

        for (int i = 0; i < this.LocalizationParameters.Length; i++)
        {
            object parameter = this.LocalizationParameters[i];
            if (parameter is string)
            {
                this.serializableStringParameters.Add(i, (string)parameter);
            }
            else if (parameter is int)
            {
                this.serializableIntParameters.Add(i, (int)parameter);
            }
            else if (parameter is GameEntityGUID)
            {
                this.serializableGUIDParameters.Add(i, (GameEntityGUID)parameter);
            }
        }
    }

    /// <summary>
    /// Writes each map entry back at its index, so LocalizationParameters must already be sized
    /// from the saved count.
    /// </summary>
    private void BuildParametersFromSerializableLists()
    {
        foreach (KeyValuePair<int, int> pair in this.serializableIntParameters)
        {
            this.LocalizationParameters[pair.Key] = pair.Value;
        }
        foreach (KeyValuePair<int, string> pair in this.serializableStringParameters)
        {
            this.LocalizationParameters[pair.Key] = pair.Value;
        }
        foreach (KeyValuePair<int, GameEntityGUID> pair in this.serializableGUIDParameters)
        {
            this.LocalizationParameters[pair.Key] = pair.Value;
        }
    }
    #endregion

    public GameEntityGUID GUID { get; private set; }
    public RemainsDefinition Definition { get; private set; }
    public Planet Planet { get; private set; }
    public int Value { get; private set; }
    public object[] LocalizationParameters { get; private set; }
    public StaticString SpawnedAnomalyName { get; private set; }

    /// <summary>
    /// Builds text from the definition's GUI description and fills it with each parameter converted
    /// to a string.
    /// </summary>
    public string GetDescription()
    {
        string descriptionGuiName = Definition.Name;
        var description = Gui.GetDescription(descriptionGuiName);
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(gameEntityRepositoryService);
        string[] parameters = new string[this.LocalizationParameters.Length];
        for (int i = 0; i < this.LocalizationParameters.Length; i++)
        {
            object iter = this.LocalizationParameters[i];
            if (iter is string)
            {
                // Strings are treated as localization keys.
                parameters[i] = Gui.Localize((string)iter);
            }
            else if (iter is int)
            {
                parameters[i] = ((int)iter).ToString();
            }
            else if (iter is GameEntityGUID)
            {
                IGameEntity entity;
                // A single unresolved GUID logs an error and makes the whole description empty.
                if (!gameEntityRepositoryService.TryGetValue((GameEntityGUID)iter, out entity))
                {
                    Game.LogError("Could not retrieve entity #{0}", (GameEntityGUID)iter);
                    return string.Empty;
                }
                var nameProvider = entity as Cyrotor.Unity.Gui.ILocalizedNameProvider;
                Game.AssertNotNull(nameProvider);

                // Empires show their leader name as seen by the current player; other entities
                // show their localized name.
                if(entity is Empire)
                {
                    parameters[i] = Gui.GuiWrapperProviderService.GetGuiEmpire((Empire)entity).GetLeaderName(Gui.PlayerEmpire, false, true, false, false, "%EmpireYouTitle");
                }
                else
                    parameters[i] = nameProvider.LocalizedName;
            }
        }
        // The parameters go both to Localize and to string.Format, which fills placeholders such
        // as {0}.
        return string.Format(Gui.Localize(description, parameters), parameters);
    }

    /// <summary>
    /// Asks whether this existing remains outranks new remains of otherDefinition and otherValue,
    /// using this remains' Value as its own side of the comparison.
    /// </summary>
    public bool IsGreater(RemainsDefinition otherDefinition, int otherValue)
    {
        Game.AssertNotNull(this.Definition);
        return this.Definition.IsGreater(Value, otherDefinition, otherValue);
    }

    /// <summary>
    /// Reattaches the planet, which serialization does not restore.
    /// </summary>
    public void Load(Planet planet)
    {
        this.Planet = planet;
    }

    /// <summary>
    /// Drops the planet and definition references; RemainsDefinition calls this after the remains
    /// is removed and unregistered.
    /// </summary>
    public void Release()
    {
        this.Planet = null;
        this.Definition = null;
    }

    public override string ToString()
    {
        return string.Format("{0}#{1} on {2}", this.Definition.Name, this.GUID, this.Planet);
    }
}
