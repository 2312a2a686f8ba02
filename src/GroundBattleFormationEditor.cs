using System.Collections;
using System.IO;
using System;
using System.Collections.Generic;

using Cyrotor.Unity.Framework;

using System.Xml.Serialization;

using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

public class GroundBattleFormationEditor : global::Cyrotor.Unity.Framework.Behaviour
{
    [SerializeField]
    private UnityEngine.Object GroundBattleFormationPrefab;

    [SerializeField]
    private bool ShowIndexes = false;

    [SerializeField]
    private bool ShowUnits = false;

    private bool oldShowIndexes = false;
    private bool oldShowUnits = false;
    private string filePath = "Public/GroundBattle";
    private string fileName = "GroundBattleFormationDefinitions[DLC2]";

    public void SaveToDatabase()
    {
    }

    protected override IEnumerator Start()
    {
        yield return base.Start();

        IDatabase<GroundBattleFormationDefinition> formationDefinitionDatabase = null;
        while(formationDefinitionDatabase == null)
        {
            formationDefinitionDatabase = Databases.GetDatabase<GroundBattleFormationDefinition>(false);
            yield return null;
        }

        this.oldShowIndexes = this.ShowIndexes;
        this.oldShowUnits = this.ShowUnits;

        View.AssertNotNull(this.GroundBattleFormationPrefab);

        foreach (GroundBattleFormationDefinition formationDefinition in formationDefinitionDatabase)
        {
            GameObject formationDefinitionGo = UnityEngine.Object.Instantiate(this.GroundBattleFormationPrefab, this.gameObject.transform) as GameObject;
            formationDefinitionGo.name = formationDefinition.Name;
            GroundBattleFormationEditorItem formationDefinitionItem = formationDefinitionGo.GetComponent<GroundBattleFormationEditorItem>();
            View.AssertNotNull(formationDefinitionItem);

            formationDefinitionItem.Ignite(formationDefinition);
            formationDefinitionGo.SetActive(false);
        }
    }

    private void Update()
    {
        if(this.oldShowUnits != this.ShowUnits)
        {
            this.oldShowUnits = this.ShowUnits;

            GroundBattleFormationZoneSlotItem[] slotItems = base.GetComponentsInChildren<GroundBattleFormationZoneSlotItem>(true);
            for (int i = 0; i < slotItems.Length; ++i)
            {
                slotItems[i].SpriteRenderer.gameObject.SetActive(this.ShowUnits);
                slotItems[i].SocleRenderer.gameObject.SetActive(this.ShowUnits);
            }
        }

        if (this.oldShowIndexes != this.ShowIndexes)
        {
            this.oldShowIndexes = this.ShowIndexes;

            GroundBattleFormationZoneSlotItem[] slotItems = base.GetComponentsInChildren<GroundBattleFormationZoneSlotItem>(true);
            for (int i = 0; i < slotItems.Length; ++i)
            {
                slotItems[i].TextMesh.gameObject.SetActive(this.ShowIndexes);
            }
        }
    }

    private void SaveFile(string saveFilePath)
    {
        if (string.IsNullOrEmpty(saveFilePath))
        {
            throw new System.ArgumentException("save file path must be valid.", "saveFilePath");
        }

        XmlAttributeOverrides xmlAttributeOverrides = this.BuildAttributeOverrides(null);
        XmlSerializer xmlSerializer = new XmlSerializer(typeof(List<GroundBattleFormationDefinition>), xmlAttributeOverrides, null, new XmlRootAttribute("Datatable"), string.Empty);

        List<GroundBattleFormationDefinition> formationDefinitions = new List<GroundBattleFormationDefinition>();

        GroundBattleFormationEditorItem[] formationEditorItems = base.GetComponentsInChildren<GroundBattleFormationEditorItem>(true);

        for (int i = 0; i < formationEditorItems.Length; i++)
        {
            GroundBattleFormationEditorItem formationEditorItem = formationEditorItems[i];
            if (!formationEditorItem.PreSaveCheck())
            {
                return;
            }

            GroundBattleFormationDefinition formationDefinition = formationEditorItem.GenerateDefinition();
            formationDefinitions.Add(formationDefinition);
        }

        using (StreamWriter streamWriter = new StreamWriter(saveFilePath, false))
        {
            xmlSerializer.Serialize(streamWriter, formationDefinitions);
        }

        this.filePath = saveFilePath;
        this.fileName = System.IO.Path.GetFileName(this.filePath);
    }

    private XmlAttributeOverrides BuildAttributeOverrides(Type[] types)
    {
        XmlAttributeOverrides xmlAttributeOverrides = new XmlAttributeOverrides();
        XmlAttributes xmlAttributes = new XmlAttributes();
        string typeName = string.Empty;

        Type type = typeof(GroundBattleFormationDefinition);
        XmlTypeAttribute customAttribute = Attribute.GetCustomAttribute(type, typeof(XmlTypeAttribute)) as XmlTypeAttribute;
        if (customAttribute != null)
        {
            typeName = customAttribute.TypeName;
        }
        else
        {
            typeName = type.Name;
        }

        xmlAttributes.XmlElements.Add(new XmlElementAttribute(typeName, type));

        if (types != null)
        {
            for (int i = 0; i < types.Length; ++i)
            {
                type = types[i];
                customAttribute = Attribute.GetCustomAttribute(type, typeof(XmlTypeAttribute)) as XmlTypeAttribute;
                if (customAttribute != null)
                {
                    typeName = customAttribute.TypeName;
                }
                else
                {
                    typeName = type.Name;
                }

                xmlAttributes.XmlElements.Add(new XmlElementAttribute(typeName, type));
            }
        }

        xmlAttributeOverrides.Add(typeof(List<GroundBattleFormationDefinition>), "Elements", xmlAttributes);
        return xmlAttributeOverrides;
    }
}
