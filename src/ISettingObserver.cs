/// <summary>
/// Lets an object gate changes to a game setting and learn of either a picked item or a typed
/// value.
/// </summary>
public interface ISettingObserver
{
	bool CanModifyGameSettings(GameSettingDefinition setting);

	void OnSettingModified(GameSettingDefinition modifiedSetting, GameSettingDefinition.ItemDefinition selectedSettingItem);

	void OnEditableSettingModified(GameSettingDefinition modifiedSetting, string editedValue);
}
