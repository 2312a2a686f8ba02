/*
 * Game-node notification whose text and image come from the special node's definition. Title and
 * description take the node name as argument 0 and the definition's localized title as argument 1.
 * The image is the definition's mood-sized texture.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class NotificationOnSpecialNode : NotificationOnGameNode
{
    public NotificationOnSpecialNode()
    {
    }

    public override bool HasLocation
    {
        get
        {
            return true;
        }
    }

    public SpecialNode SpecialNode
    {
        get
        {
            // Null when the bound node is not a SpecialNode.
            return GameNode as SpecialNode;
        }
    }

    public override string GetTitle()
    {
        Gui.AssertNotNull(GuiElement);
        return Gui.Localize(GuiElement.Title, new object[]
        {
            GameNode.LocalizedName,
            Gui.GetLocalizedTitle(SpecialNode.SpecialNodeDefinition.Name, false)
        });
    }

    public override string GetDescription()
    {
        Gui.AssertNotNull(GuiElement);
        return Gui.Localize(GuiElement.Description, new object[]
        {
            GameNode.LocalizedName,
            Gui.GetLocalizedTitle(SpecialNode.SpecialNodeDefinition.Name, false)
        });
    }

    public override Texture2D GetImage()
    {
        return Gui.GetTexture(SpecialNode.SpecialNodeDefinition.Name, Gui.ImageSize.Mood, null);
    }
}
